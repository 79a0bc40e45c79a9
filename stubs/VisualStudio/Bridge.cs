// Stands in for Visual Studio: COM, which lets Visual Studio's objects answer as the package's
// interfaces. The package declares its EnvDTE and VCProjectEngine types locally ([TypeIdentifier]):
// the C# compiler hides such types from other assemblies and Mono has no type equivalence, so each
// stand-in object gets a proxy type, emitted at run time, that implements the interfaces with
// public members and forwards every call by name to the stand-in object, whose members nothing
// calls are simply missing (NotImplementedException). The shell's interop interfaces are answered
// the same way.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.ExceptionServices;

namespace StandIn
{
    /// <summary>
    /// A stand-in object that answers as some of the package's interop interfaces.
    /// </summary>
    public abstract class Com
    {
        internal const string VC = "Microsoft.VisualStudio.VCProjectEngine.";
        internal const string SI = "Microsoft.VisualStudio.Shell.Interop.";
        private object proxy;

        /// <summary>
        /// Full names of the interfaces this object implements: the package's, or the interop
        /// assembly's.
        /// </summary>
        protected abstract string Types { get; }

        /// <summary>
        /// The object the package sees: one proxy per stand-in object, so identity holds.
        /// </summary>
        public object Proxy
        {
            get { return proxy ?? (proxy = Bridge.Make(this, Types)); }
        }

        protected static IEnumerator Each(IEnumerable<Com> items)
        {
            return items.Select(i => i.Proxy).ToList().GetEnumerator();
        }
    }

    /// <summary>
    /// Base of the emitted proxy types.
    /// </summary>
    public class ComProxy
    {
        public readonly Com Impl;

        public ComProxy(Com impl)
        {
            Impl = impl;
        }
    }

    public static class Bridge
    {
        private static readonly Dictionary<string, Type> proxyTypes = new Dictionary<string, Type>();
        private static ModuleBuilder module;

        /// <summary>
        /// The assembly that declares the interop types: the package's.
        /// </summary>
        public static Assembly Package { get; } = typeof(Intel.Cpp.IntelPackage).Assembly;

        public static Type Type(string fullName)
        {
            return Package.GetType(fullName) ?? typeof(Microsoft.VisualStudio.OLE.Interop.IOleCommandTarget).Assembly.GetType(fullName, true);
        }

        internal static object Make(Com impl, string types)
        {
            lock (proxyTypes)
            {
                if (!proxyTypes.TryGetValue(types, out Type type))
                {
                    type = proxyTypes[types] = Emit(types.Split(' ').Select(Type).ToArray());
                }
                return Activator.CreateInstance(type, impl);
            }
        }

        /// <summary>
        /// Calls the stand-in's public member of the same name: proxies come in as stand-in objects,
        /// enums as their numbers; stand-in objects go out as their proxies, and so do out values.
        /// </summary>
        public static object Call(Com impl, string name, object[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                args[i] = args[i] is ComProxy p ? p.Impl : args[i] is Enum e ? Convert.ToInt32(e) : args[i];
            }
            MethodInfo method = impl.GetType().GetMethod(name) ?? throw new NotImplementedException(impl.GetType().Name + "." + name);
            try
            {
                object result = method.Invoke(impl, args);
                for (int i = 0; i < args.Length; i++)
                {
                    args[i] = args[i] is Com o ? o.Proxy : args[i];
                }
                return result is Com c ? c.Proxy : result;
            }
            catch (TargetInvocationException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }

        private static Type Emit(Type[] interfaces)
        {
            if (module == null)
            {
                module = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("StandIn.Proxies"), AssemblyBuilderAccess.Run).DefineDynamicModule("StandIn.Proxies");
            }
            Type[] all = interfaces.Concat(interfaces.SelectMany(i => i.GetInterfaces())).Distinct().ToArray();
            TypeBuilder tb = module.DefineType("Proxy" + proxyTypes.Count + "_" + interfaces[0].Name, TypeAttributes.Public | TypeAttributes.Class, typeof(ComProxy), all);
            ConstructorBuilder ctor = tb.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, new[] { typeof(Com) });
            ILGenerator il = ctor.GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Call, typeof(ComProxy).GetConstructors()[0]);
            il.Emit(OpCodes.Ret);

            var methods = new Dictionary<string, MethodBuilder>();
            foreach (MethodInfo m in all.SelectMany(i => i.GetMethods()))
            {
                Type[] ps = m.GetParameters().Select(p => p.ParameterType).ToArray();
                string key = m.Name + "(" + string.Join(",", ps.Select(p => p.FullName)) + ")";
                if (!methods.TryGetValue(key, out MethodBuilder mb))
                {
                    mb = methods[key] = tb.DefineMethod(m.Name, MethodAttributes.Public | MethodAttributes.Virtual | MethodAttributes.Final | MethodAttributes.HideBySig | MethodAttributes.NewSlot | (m.IsSpecialName ? MethodAttributes.SpecialName : 0), m.ReturnType, ps);
                    il = mb.GetILGenerator();
                    LocalBuilder args = il.DeclareLocal(typeof(object[]));
                    il.Emit(OpCodes.Ldc_I4, ps.Length);
                    il.Emit(OpCodes.Newarr, typeof(object));
                    il.Emit(OpCodes.Stloc, args);
                    for (int i = 0; i < ps.Length; i++)
                    {
                        Type p = ps[i].IsByRef ? ps[i].GetElementType() : ps[i];
                        il.Emit(OpCodes.Ldloc, args);
                        il.Emit(OpCodes.Ldc_I4, i);
                        il.Emit(OpCodes.Ldarg, i + 1);
                        if (ps[i].IsByRef)
                        {
                            il.Emit(OpCodes.Ldobj, p);
                        }
                        if (p.IsValueType)
                        {
                            il.Emit(OpCodes.Box, p);
                        }
                        il.Emit(OpCodes.Stelem_Ref);
                    }
                    il.Emit(OpCodes.Ldarg_0);
                    il.Emit(OpCodes.Ldfld, typeof(ComProxy).GetField("Impl"));
                    il.Emit(OpCodes.Ldstr, m.Name);
                    il.Emit(OpCodes.Ldloc, args);
                    il.Emit(OpCodes.Call, typeof(Bridge).GetMethod("Call"));
                    for (int i = 0; i < ps.Length; i++)
                    {
                        if (ps[i].IsByRef)
                        {
                            il.Emit(OpCodes.Ldarg, i + 1);
                            il.Emit(OpCodes.Ldloc, args);
                            il.Emit(OpCodes.Ldc_I4, i);
                            il.Emit(OpCodes.Ldelem_Ref);
                            Unbox(il, ps[i].GetElementType());
                            il.Emit(OpCodes.Stobj, ps[i].GetElementType());
                        }
                    }
                    if (m.ReturnType == typeof(void))
                    {
                        il.Emit(OpCodes.Pop);
                    }
                    else
                    {
                        Unbox(il, m.ReturnType);
                    }
                    il.Emit(OpCodes.Ret);
                }
                tb.DefineMethodOverride(mb, m);
            }

            // Properties too, for the package's late-bound (dynamic) reads.
            foreach (PropertyInfo p in all.SelectMany(i => i.GetProperties()).GroupBy(p => p.Name).Select(g => g.First()))
            {
                Type[] index = p.GetIndexParameters().Select(x => x.ParameterType).ToArray();
                PropertyBuilder pb = tb.DefineProperty(p.Name, PropertyAttributes.None, p.PropertyType, index);
                string sig = "(" + string.Join(",", index.Select(x => x.FullName));
                if (p.CanRead)
                {
                    pb.SetGetMethod(methods["get_" + p.Name + sig + ")"]);
                }
                if (p.CanWrite)
                {
                    pb.SetSetMethod(methods["set_" + p.Name + sig + (index.Length > 0 ? "," : "") + p.PropertyType.FullName + ")"]);
                }
            }
            return tb.CreateType();
        }

        private static void Unbox(ILGenerator il, Type type)
        {
            il.Emit(type.IsValueType ? OpCodes.Unbox_Any : OpCodes.Castclass, type);
        }
    }
}
