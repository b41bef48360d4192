// Stand-in for LuaInterface (the Lua binding for Unity): LuaState, LuaStatic, LuaDLL and the LoadLuaFile
// delegate. The Lua work is handed on to MoonSharp; L is a handle that maps back to its LuaState.
namespace LuaInterface
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using MoonSharp.Interpreter;
    using MoonSharp.Interpreter.Interop;
    using MoonSharp.Interpreter.Interop.RegistrationPolicies;
    using MoonSharp.Interpreter.Loaders;
    using MoonSharp.Interpreter.Platforms;

    public delegate byte[] LoadLuaFile(string path);

    public static class LuaStatic
    {
        /// Reads a Lua file by name for DoFile, LoadFile and require.
        public static LoadLuaFile LoadLua;
    }

    public class LuaState : IScriptLoader
    {
        /// Non-zero: Lua errors carry their call stack (see LuaFunction.gErrFunc).
        public const int gErrFunc = 1;

        internal readonly Script script;
        /// Values left by luaL_loadbuffer, lua_pcall and lua_dostring, read by ObjectTranslator.
        internal readonly List<DynValue> stack = new List<DynValue>();
        public IntPtr L { get; private set; }

        static LuaState()
        {
            // MoonSharp takes any loaded UnityEngine.* type (the engine stand-in's) for Unity: it then prints a
            // spurious loader error once and cuts io/os down. Keep that line out and use its .NET platform.
            TextWriter stdout = Console.Out;
            Console.SetOut(TextWriter.Null);
            try {
                RuntimeHelpers.RunClassConstructor(typeof(Script).TypeHandle);
            } finally {
                Console.SetOut(stdout);
            }
            Script.GlobalOptions.Platform = new DotNetCorePlatformAccessor();
            UserData.RegistrationPolicy = new SafePolicy();
            var cc = Script.GlobalOptions.CustomConverters;
            foreach (var t in new[] { typeof(object), typeof(LuaFunction) }) {
                cc.SetScriptToClrCustomConversion(DataType.Function, t, v => new LuaFunction(v));
            }
            foreach (var t in new[] { typeof(object), typeof(LuaTable) }) {
                cc.SetScriptToClrCustomConversion(DataType.Table, t, v => new LuaTable(v));
            }
            cc.SetClrToScriptCustomConversion(typeof(LuaFunction), (s, o) => ((LuaBase)o).lua);
            cc.SetClrToScriptCustomConversion(typeof(LuaTable), (s, o) => ((LuaBase)o).lua);
        }

        public LuaState()
        {
            script = new Script(CoreModules.Preset_Complete);
            script.Options.ScriptLoader = this;
            script.Options.DebugPrint = s => UnityEngine.Debug.Log(s);
            var luanet = new Table(script);
            luanet["import_type"] = (Func<string, DynValue>)importType;
            script.Globals["luanet"] = luanet;
            L = GCHandle.ToIntPtr(GCHandle.Alloc(this, GCHandleType.Weak));
        }

        static DynValue importType(string name)
        {
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies()) {
                Type t = a.GetType(name);
                if (t != null) return UserData.CreateStatic(t);
            }
            return DynValue.Nil;
        }

        internal static LuaState of(IntPtr L)
        {
            return (LuaState)GCHandle.FromIntPtr(L).Target;
        }

        /// Loads the chunk through LuaStatic.LoadLua, runs it and returns its results (null for none).
        public object[] DoFile(string path)
        {
            return LoadFile(path).Call();
        }

        /// Loads and compiles the chunk without running it.
        public LuaFunction LoadFile(string path)
        {
            return new LuaFunction(LuaBase.run(script, () => script.LoadFile(path)));
        }

        /// The value at a dotted path from the globals ("a.b.c"), or null where a step is not a table.
        DynValue find(string path)
        {
            DynValue v = DynValue.NewTable(script.Globals);
            foreach (string k in path.Split('.')) {
                if (v.Type != DataType.Table) return null;
                v = v.Table.Get(k);
            }
            return v;
        }

        public LuaFunction GetFunction(string path)
        {
            return this[path] as LuaFunction;
        }

        public LuaTable GetTable(string path)
        {
            return this[path] as LuaTable;
        }

        public object this[string path] {
            get { return find(path)?.ToObject(); }
            set {
                int i = path.LastIndexOf('.');
                DynValue t = i < 0 ? DynValue.NewTable(script.Globals) : find(path.Substring(0, i));
                if (t == null || t.Type != DataType.Table) throw new LuaScriptException(path + ": not a table");
                t.Table[path.Substring(i + 1)] = value;
            }
        }

        // Chunks (DoFile, LoadFile, require) are read through LuaStatic.LoadLua; module "a.b" is the file "a/b.lua".
        string IScriptLoader.ResolveModuleName(string modname, Table globalContext)
        {
            return modname.Replace('.', '/') + ".lua";
        }

        string IScriptLoader.ResolveFileName(string filename, Table globalContext)
        {
            return filename;
        }

        object IScriptLoader.LoadFile(string file, Table globalContext)
        {
            byte[] bytes = LuaStatic.LoadLua == null ? null : LuaStatic.LoadLua(file);
            if (bytes == null) throw new ScriptRuntimeException("cannot open " + file);
            return new MemoryStream(bytes);
        }
    }

    public static class LuaDLL
    {
        /// Runs f on L's script and puts its value (when keep) or the error message on L's stack; 0 or err.
        static int onStack(IntPtr L, int err, bool keep, Func<Script, DynValue> f)
        {
            LuaState ls = LuaState.of(L);
            try {
                DynValue v = LuaBase.run(ls.script, () => f(ls.script));
                if (keep) ls.stack.Add(v);
                return 0;
            } catch (LuaScriptException e) {
                ls.stack.Add(DynValue.NewString(e.Message));
                return err;
            }
        }

        /// Compiles and runs the string; 0 on success, 1 on an error.
        public static int lua_dostring(IntPtr L, string chunk)
        {
            return onStack(L, 1, false, s => s.DoString(chunk));
        }

        /// Compiles the first size bytes and leaves the chunk on the stack without running it;
        /// 0 on success, LUA_ERRSYNTAX (3) otherwise.
        public static int luaL_loadbuffer(IntPtr L, byte[] buff, int size, string name)
        {
            return onStack(L, 3, true, s => s.LoadStream(new MemoryStream(buff, 0, size), null, name));
        }

        /// Calls the function under the nArgs arguments on top of the stack, taking them all off, and leaves
        /// nResults of its results there (all for LUA_MULTRET, -1), or the error message; 0 or LUA_ERRRUN (2).
        public static int lua_pcall(IntPtr L, int nArgs, int nResults, int errfunc)
        {
            List<DynValue> stack = LuaState.of(L).stack;
            int at = stack.Count - nArgs - 1;
            DynValue f = stack[at];
            DynValue[] args = stack.GetRange(at + 1, nArgs).ToArray();
            stack.RemoveRange(at, nArgs + 1);
            return onStack(L, 2, false, s => {
                DynValue r = s.Call(f, args);
                DynValue[] rs = r.Type == DataType.Tuple ? r.Tuple : r.Type == DataType.Void ? new DynValue[0] : new[] { r };
                stack.AddRange(nResults < 0 ? rs : rs.Concat(Enumerable.Repeat(DynValue.Nil, nResults)).Take(nResults));
                return r;
            });
        }

        /// The value at index (from the top when negative) as a string, or null when it is neither a string nor a number.
        public static string lua_tostring(IntPtr L, int index)
        {
            List<DynValue> stack = LuaState.of(L).stack;
            return stack[index < 0 ? stack.Count + index : index - 1].CastToString();
        }

        /// Takes n values off the top of the stack.
        public static void lua_pop(IntPtr L, int n)
        {
            List<DynValue> stack = LuaState.of(L).stack;
            stack.RemoveRange(stack.Count - n, n);
        }
    }

    /// Every C# type reaches Lua as userdata (automatic registration) through a SafeDescriptor.
    class SafePolicy : IRegistrationPolicy
    {
        readonly IRegistrationPolicy auto = InteropRegistrationPolicy.Automatic;

        public IUserDataDescriptor HandleRegistration(IUserDataDescriptor newDescriptor, IUserDataDescriptor oldDescriptor)
        {
            IUserDataDescriptor d = auto.HandleRegistration(newDescriptor, oldDescriptor);
            if (d != null && oldDescriptor == null) delegatesOf(d.Type);
            return d == null || d is SafeDescriptor ? d : new SafeDescriptor(d);
        }

        /// A Lua function handed to a parameter, field or property of a delegate type arrives as that delegate
        /// (CodeGeneration.GetDelegate), as the binding's DelegateGenerator does. Where an overload of the same
        /// method takes an object at that place (e.g. ucBase.regUpdate), the binding calls that one: the function
        /// then arrives as a LuaFunction, so the delegate there is not offered.
        static void delegatesOf(Type type)
        {
            var cc = Script.GlobalOptions.CustomConverters;
            var types = new List<Type>();
            var members = type.GetMembers(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static);
            foreach (var m in members) {
                if (m is MethodBase mb) {
                    var ps = mb.GetParameters();
                    types.AddRange(ps.Where(p => !members.OfType<MethodBase>().Any(o => o.Name == mb.Name && o.GetParameters().Length == ps.Length
                        && o.GetParameters()[p.Position].ParameterType == typeof(object))).Select(p => p.ParameterType));
                } else if (m is FieldInfo f) types.Add(f.FieldType);
                else if (m is PropertyInfo pi) types.Add(pi.PropertyType);
            }
            foreach (var t in types) {
                if (typeof(Delegate).IsAssignableFrom(t) && t != typeof(Delegate) && t != typeof(MulticastDelegate) && !t.ContainsGenericParameters
                    && cc.GetScriptToClrCustomConversion(DataType.Function, t) == null) {
                    cc.SetScriptToClrCustomConversion(DataType.Function, t, v => CodeGeneration.Instance.GetDelegate(t, new LuaFunction(v)));
                }
            }
        }

        public bool AllowTypeAutoRegistration(Type type)
        {
            return auto.AllowTypeAutoRegistration(type);
        }
    }

    /// A type's members as MoonSharp describes them, but a C# exception thrown by a member called from Lua
    /// becomes a Lua error: MoonSharp leaves its call stack unbalanced when a C# exception passes through it.
    class SafeDescriptor : IUserDataDescriptor
    {
        readonly IUserDataDescriptor d;
        /// The overloads of each method name that has a params one (none for the others), read by byCount.
        readonly Dictionary<string, MethodInfo[]> paramsOverloads = new Dictionary<string, MethodInfo[]>();

        public SafeDescriptor(IUserDataDescriptor d)
        {
            this.d = d;
        }

        public string Name { get { return d.Name; } }
        public Type Type { get { return d.Type; } }

        public DynValue Index(Script script, object obj, DynValue index, bool isDirectIndexing)
        {
            return safe(guard(() => byCount(script, obj, index, d.Index(script, obj, index, isDirectIndexing))));
        }

        /// A call with more arguments than an overload of the method has parameters goes to an overload that takes
        /// them all (a params one), as the binding matches the count: MoonSharp would pick the shorter one and drop them.
        DynValue byCount(Script script, object obj, DynValue index, DynValue v)
        {
            if (v == null || v.Type != DataType.ClrFunction || index.Type != DataType.String) return v;
            if (!paramsOverloads.TryGetValue(index.String, out MethodInfo[] ms)) {
                ms = Type.GetMethods().Where(m => m.Name == index.String && MethodMemberDescriptor.CheckMethodIsCompatible(m, false)).ToArray();
                paramsOverloads[index.String] = ms = ms.Any(isParams) ? ms : new MethodInfo[0];
            }
            if (ms.Length < 2) return v;
            return DynValue.NewCallback((ctx, args) => {
                int n = args.Count - (args.IsMethodCall ? 1 : 0);
                MethodInfo[] fit = ms.Where(m => isParams(m) || m.GetParameters().Length >= n).ToArray();
                if (fit.Length == ms.Length) return v.Callback.ClrCallback(ctx, args);
                var o = new OverloadedMethodMemberDescriptor(index.String, Type, fit.Select(m => new MethodMemberDescriptor(m, InteropAccessMode.Reflection)));
                return o.GetCallback(script, obj)(ctx, args);
            }, v.Callback.Name);
        }

        static bool isParams(MethodInfo m)
        {
            return m.GetParameters().LastOrDefault()?.IsDefined(typeof(ParamArrayAttribute)) == true;
        }

        public bool SetIndex(Script script, object obj, DynValue index, DynValue value, bool isDirectIndexing)
        {
            return guard(() => d.SetIndex(script, obj, index, value, isDirectIndexing));
        }

        public string AsString(object obj)
        {
            return d.AsString(obj);
        }

        /// Calling a type (luanet.import_type's result, e.g. Vector3(1, 2, 3)) calls its constructor.
        public DynValue MetaIndex(Script script, object obj, string metaname)
        {
            if (obj == null && metaname == "__call") {
                return safe(DynValue.NewCallback((ctx, args) => ctx.Call(Index(script, null, DynValue.NewString("__new"), true), args.GetArray(1))));
            }
            return safe(d.MetaIndex(script, obj, metaname));
        }

        public bool IsTypeCompatible(Type type, object obj)
        {
            return d.IsTypeCompatible(type, obj);
        }

        static DynValue safe(DynValue v)
        {
            if (v == null || v.Type != DataType.ClrFunction) return v;
            var f = v.Callback.ClrCallback;
            return DynValue.NewCallback((ctx, args) => guard(() => f(ctx, args)), v.Callback.Name);
        }

        static T guard<T>(Func<T> f)
        {
            try {
                return f();
            } catch (Exception e) when (!(e is InterpreterException)) {
                throw new ScriptRuntimeException(e);
            }
        }
    }
}
