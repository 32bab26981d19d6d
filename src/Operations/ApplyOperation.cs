/*
 * Turns the prepared update into a running helper process. It compiles C# source embedded as a
 * manifest resource into an executable, using the CodeDOM C# provider. It then starts that
 * executable with three quoted arguments: the temporary directory, the entry executable's file
 * name and the application root. A compile failure is reported through Completed, with the error
 * list joined into the exception message. Every path returns false.
 */
using System.AutoUpdate.Core;
using System.AutoUpdate.Core.Operations;
using System.AutoUpdate.Exceptions;
using System.AutoUpdate.Library;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace System.AutoUpdate.Operations
{
    public class ApplyOperation : BasicOperation
    {
        public override bool StartOperation(UpdateInfo info)
        {
            if (info == null)
                return false;
            Info = info;

            // Started is raised before the resource lookup. If the resource is missing, Started is
            // the only event raised.
            OperationEvent(Core.OperationEvent.Started, this, new OperationEventArgs());

            #region compile bootstrap assembly

            // The executable name is given both in the constructor and in OutputAssembly, and
            // GenerateInMemory is set. It is compiled into the current directory as
            // "UpdateBootstrap.exe", the name of the process started below.
            var parameters = new CompilerParameters(new[] { "System.dll", "WindowsBase.dll" }, "UpdateBootstrap.exe")
                        {
                            GenerateExecutable = true,
                            MainClass = "System.AutoUpdate.Bootstrap.UpdateBootstrap",
                            OutputAssembly = "UpdateBootstrap.exe",
                            GenerateInMemory = true,
                        };

            var assembly = Assembly.GetExecutingAssembly();
            // The name must match the embedded resource exactly, including namespace and
            // extension, or the stream is null.
            var stream = assembly.GetManifestResourceStream("System.AutoUpdate.Bootstrap.UpdateBootstrap.cs");

            if (stream != null)
            {
                string source;
                using (StreamReader sr = new StreamReader(stream))
                    source = sr.ReadToEnd();
                var provider = new Microsoft.CSharp.CSharpCodeProvider();
                var results = provider.CompileAssemblyFromSource(parameters, source);

                if (results.Errors.HasErrors)
                {
                    var sb = new StringBuilder("Compiler Errors :\r\n");
                    foreach (CompilerError ce in results.Errors)
                    {
                        sb.AppendFormat("Line {0},{1}\t: {2}\n", ce.Line, ce.Column, ce.ErrorText);
                    }
                    OperationEvent(Core.OperationEvent.Completed, this, new OperationEventArgs { Exception = new Exception(sb.ToString()) });
                    return false;
                }

                #endregion
                #region start bootstrap assembly

                // Both here and in the compiler output the relative name resolves against the
                // current working directory. Redirecting the standard streams requires
                // UseShellExecute to be false.
                var psi = new ProcessStartInfo("UpdateBootstrap.exe")
                              {
                                  CreateNoWindow = true,
                                  UseShellExecute = false,
                                  WindowStyle = ProcessWindowStyle.Hidden,
                                  RedirectStandardInput = true,
                                  RedirectStandardOutput = true,
                                  Arguments = Quote(info.TemporaryDirectory) + " " + Quote(Path.GetFileName(Assembly.GetEntryAssembly().Location)) + " " + Quote(Info.ApplicationRoot),
                              };
                // The process handle is released at once and nothing waits for the helper to exit.
                // Completed therefore means the helper was started, not that files were replaced.
                Process.Start(psi).Dispose();
                #endregion
                OperationEvent(Core.OperationEvent.Completed, this, new OperationEventArgs());
            }
            return false;
        }

        /// <summary>
        /// Quotes an argument; backslashes before the closing quote are doubled, else they would escape it.
        /// </summary>
        private static string Quote(string argument)
        {
            // Only a trailing run of backslashes is doubled. For example, C:\App\ becomes
            // "C:\App\\". This matters because the temporary directory set during download always
            // ends with a separator.
            return "\"" + Regex.Replace(argument, @"(\\+)$", "$1$1") + "\"";
        }
    }
}
