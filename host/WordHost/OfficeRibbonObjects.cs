using System;
using System.Reflection;
using System.Reflection.Emit;

namespace WordHost
{
    /// <summary>
    /// The two ribbon objects Office hands the add-in: an <c>IRibbonUI</c> (to <c>onLoad</c>) and an
    /// <c>IRibbonControl</c> (to every control callback). Elsa declares these Office interfaces itself, as
    /// embedded interop types (<c>[TypeIdentifier]</c>): C# does not let another assembly name such types,
    /// and Mono has no type equivalence, so the classes are built at run time against Elsa's own
    /// declarations.
    /// </summary>
    internal sealed class OfficeRibbonObjects
    {
        private const string ControlInterface = "Microsoft.Office.Core.IRibbonControl";
        private const string RibbonUIInterface = "Microsoft.Office.Core.IRibbonUI";

        private readonly Type _controlType;
        private readonly Type _ribbonUIType;

        /// <param name="elsa">The assembly declaring the add-in's Office ribbon interfaces.</param>
        public OfficeRibbonObjects(Assembly elsa)
        {
            var module = AssemblyBuilder
                .DefineDynamicAssembly(new AssemblyName("WordHost.OfficeRibbon"), AssemblyBuilderAccess.Run)
                .DefineDynamicModule("WordHost.OfficeRibbon");
            _controlType = BuildControl(module, elsa.GetType(ControlInterface, throwOnError: true));
            _ribbonUIType = BuildRibbonUI(module, elsa.GetType(RibbonUIInterface, throwOnError: true));
        }

        /// <summary>A control of the given id and tag, as Office passes to a control's callbacks.</summary>
        public object CreateControl(string id, string tag) => Activator.CreateInstance(_controlType, id, tag);

        /// <summary>The ribbon UI; each <c>InvalidateControl(id)</c> the add-in calls goes to <paramref name="invalidateControl"/>.</summary>
        public object CreateRibbonUI(Action<string> invalidateControl) => Activator.CreateInstance(_ribbonUIType, invalidateControl);

        /// <summary>class RibbonControl : IRibbonControl { RibbonControl(string id, string tag); string Id; string Tag; }</summary>
        private static Type BuildControl(ModuleBuilder module, Type controlInterface)
        {
            var type = module.DefineType("WordHost.OfficeRibbon.RibbonControl", TypeAttributes.Public | TypeAttributes.Sealed,
                typeof(object), new[] { controlInterface });
            var id = type.DefineField("_id", typeof(string), FieldAttributes.Private | FieldAttributes.InitOnly);
            var tag = type.DefineField("_tag", typeof(string), FieldAttributes.Private | FieldAttributes.InitOnly);

            var il = type.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard,
                new[] { typeof(string), typeof(string) }).GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Call, typeof(object).GetConstructor(Type.EmptyTypes)!);
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Stfld, id);
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_2);
            il.Emit(OpCodes.Stfld, tag);
            il.Emit(OpCodes.Ret);

            ReturnField(type, controlInterface.GetProperty("Id")!.GetGetMethod(), id);
            ReturnField(type, controlInterface.GetProperty("Tag")!.GetGetMethod(), tag);
            return type.CreateType();
        }

        /// <summary>class RibbonUI : IRibbonUI { RibbonUI(Action&lt;string&gt; invalidate); void InvalidateControl(string id) => invalidate(id); }</summary>
        private static Type BuildRibbonUI(ModuleBuilder module, Type ribbonUIInterface)
        {
            var type = module.DefineType("WordHost.OfficeRibbon.RibbonUI", TypeAttributes.Public | TypeAttributes.Sealed,
                typeof(object), new[] { ribbonUIInterface });
            var invalidate = type.DefineField("_invalidate", typeof(Action<string>), FieldAttributes.Private | FieldAttributes.InitOnly);

            var il = type.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard,
                new[] { typeof(Action<string>) }).GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Call, typeof(object).GetConstructor(Type.EmptyTypes)!);
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Stfld, invalidate);
            il.Emit(OpCodes.Ret);

            var declared = ribbonUIInterface.GetMethod("InvalidateControl")!;
            var method = type.DefineMethod(declared.Name, Implementation, typeof(void), new[] { typeof(string) });
            il = method.GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldfld, invalidate);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Callvirt, typeof(Action<string>).GetMethod("Invoke")!);
            il.Emit(OpCodes.Ret);
            type.DefineMethodOverride(method, declared);
            return type.CreateType();
        }

        private const MethodAttributes Implementation = MethodAttributes.Public | MethodAttributes.Virtual | MethodAttributes.Final |
                                                        MethodAttributes.HideBySig | MethodAttributes.NewSlot;

        /// <summary>Implements the interface getter <paramref name="declared"/> by returning <paramref name="field"/>.</summary>
        private static void ReturnField(TypeBuilder type, MethodInfo declared, FieldInfo field)
        {
            var method = type.DefineMethod(declared.Name, Implementation | MethodAttributes.SpecialName, field.FieldType, Type.EmptyTypes);
            var il = method.GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldfld, field);
            il.Emit(OpCodes.Ret);
            type.DefineMethodOverride(method, declared);
        }
    }
}
