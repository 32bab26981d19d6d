/*
 * Internal class whose only member is an empty public constructor; an instance carries no state or
 * behavior.
 */
using System.AutoUpdate.Library;
using System.AutoUpdate.Security;
using System.AutoUpdate.Exceptions;
using System.AutoUpdate.Managers;
using System.AutoUpdate.Extensions;
using System.AutoUpdate.Tools;


namespace System.AutoUpdate.Core.Sources
{
    internal class SoapSource
    {
        public SoapSource()
        {
        }
    }
}
