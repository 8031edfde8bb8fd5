/*
 * Registers or unregisters, for COM, a handler library that sits in the same directory as this
 * executable. Running with no arguments registers it. Running with any argument unregisters it.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace RegCntxtHndl
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                // Only the argument count is checked, so any argument text selects unregistration.
                if (args.Length == 0)
                {
                    string asm_path = Assembly.GetExecutingAssembly().Location;
                    asm_path = Path.GetDirectoryName(asm_path);
                    asm_path += "\\SolrirelContextMenuHandler.dll";
                    Assembly asm = Assembly.LoadFile(asm_path);

                    RegistrationServices reg_services = new RegistrationServices();
                    // SetCodeBase records the library's file path in the registry, so COM can find
                    // it at that location.
                    reg_services.RegisterAssembly(asm, AssemblyRegistrationFlags.SetCodeBase);
                }
                else
                {
                    string asm_path = Assembly.GetExecutingAssembly().Location;
                    asm_path = Path.GetDirectoryName(asm_path);
                    asm_path += "\\SolrirelContextMenuHandler.dll";
                    Assembly asm = Assembly.LoadFile(asm_path);

                    RegistrationServices reg_services = new RegistrationServices();
                    reg_services.UnregisterAssembly(asm);
                }
            }
            catch (Exception ex)
            {
                // Failures are only printed, not rethrown, so the process still ends normally.
                Console.WriteLine(ex.Message + "\n" + ex.StackTrace);
            }
        }
    }
}
