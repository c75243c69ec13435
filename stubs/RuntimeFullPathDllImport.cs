// Stand-in for Evritra.RuntimeFullPathDllImport: binds a DllImport-style template to a native library
// given by its full path at run time, through a P/Invoke method emitted with Reflection.Emit.
using System;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;

namespace Evritra.RuntimeFullPathDllImport
{
    public static class RuntimeFullPathDllImport<T> where T : class
    {
        /// <summary>
        /// A delegate of type T that calls, in the library at fullPath, the function that the
        /// template's DllImport names. The library is bound at the first call.
        /// </summary>
        public static T CreatePInvokeMethod(string fullPath, Delegate template)
        {
            MethodInfo method = template.Method;
            var import = (DllImportAttribute)method.GetCustomAttributes(typeof(DllImportAttribute), false).Single();
            var module = AppDomain.CurrentDomain
                .DefineDynamicAssembly(new AssemblyName("RuntimeFullPathDllImport." + method.Name), AssemblyBuilderAccess.Run)
                .DefineDynamicModule(method.Name);
            var type = module.DefineType("NativeMethods", TypeAttributes.Public | TypeAttributes.Abstract | TypeAttributes.Sealed);
            var pinvoke = type.DefinePInvokeMethod(method.Name, fullPath, import.EntryPoint ?? method.Name,
                MethodAttributes.Public | MethodAttributes.Static | MethodAttributes.PinvokeImpl, CallingConventions.Standard,
                method.ReturnType, method.GetParameters().Select(p => p.ParameterType).ToArray(),
                import.CallingConvention, import.CharSet);
            pinvoke.SetImplementationFlags(MethodImplAttributes.PreserveSig);
            return (T)(object)Delegate.CreateDelegate(typeof(T), type.CreateType().GetMethod(method.Name));
        }
    }
}
