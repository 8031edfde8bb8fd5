// Stand-in for the Windows COM registration (System.Runtime.InteropServices.RegistrationServices),
// whose two calls Mono does not implement. It writes the same keys through Microsoft.Win32.Registry,
// which Mono keeps in files, and calls the classes' own register and unregister functions.
// Compiled into RegCntxtHndl only when not building on Windows.
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace RegCntxtHndl
{
    class RegistrationServices
    {
        public bool RegisterAssembly(Assembly assembly, AssemblyRegistrationFlags flags)
        {
            foreach (Type t in assembly.GetExportedTypes())
            {
                if (!IsComClass(t))
                    continue;
                using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(@"CLSID\" + t.GUID.ToString("B") + @"\InprocServer32"))
                {
                    key.SetValue("", "mscoree.dll");
                    key.SetValue("Class", t.FullName);
                    key.SetValue("Assembly", assembly.FullName);
                    key.SetValue("RuntimeVersion", assembly.ImageRuntimeVersion);
                    if ((flags & AssemblyRegistrationFlags.SetCodeBase) != 0)
                        key.SetValue("CodeBase", assembly.CodeBase);
                }
                CallFunction(t, typeof(ComRegisterFunctionAttribute));
            }
            return true;
        }

        public bool UnregisterAssembly(Assembly assembly)
        {
            foreach (Type t in assembly.GetExportedTypes())
            {
                if (!IsComClass(t))
                    continue;
                CallFunction(t, typeof(ComUnregisterFunctionAttribute));
                Registry.ClassesRoot.DeleteSubKeyTree(@"CLSID\" + t.GUID.ToString("B"), false);
            }
            return true;
        }

        private static bool IsComClass(Type t)
        {
            object[] visible = t.GetCustomAttributes(typeof(ComVisibleAttribute), false);
            if (visible.Length == 0)
                visible = t.Assembly.GetCustomAttributes(typeof(ComVisibleAttribute), false);
            return t.IsClass && !t.IsAbstract && t.IsDefined(typeof(GuidAttribute), false)
                && (visible.Length == 0 || ((ComVisibleAttribute)visible[0]).Value);
        }

        private static void CallFunction(Type t, Type attribute)
        {
            foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (m.IsDefined(attribute, false))
                    m.Invoke(null, new object[] { t });
            }
        }
    }
}
