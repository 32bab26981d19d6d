/*
 * Internal class with no members beyond an empty constructor, so creating one does nothing.
 */
using System.AutoUpdate.Library;
using System.AutoUpdate.Security;
using System.AutoUpdate.Exceptions;
using System.AutoUpdate.Managers;
using System.AutoUpdate.Tools;

namespace System.AutoUpdate.Core.Sources
{
    internal class BitsSource
    {
        public BitsSource()
        {
        }
    }
}
