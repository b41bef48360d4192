// Stand-in for LuaInterface (the Lua binding for Unity): LuaFunction, LuaTable and LuaScriptException,
// wrapping MoonSharp values. Lua values reach C# as double, string, bool, null, LuaFunction, LuaTable
// or the C# object of a userdata.
namespace LuaInterface
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using MoonSharp.Interpreter;

    public abstract class LuaBase
    {
        internal readonly DynValue lua;

        internal LuaBase(DynValue lua)
        {
            this.lua = lua;
        }

        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        static readonly FieldInfo sMain = typeof(Script).GetField("m_MainProcessor", Private);
        static readonly FieldInfo sCoroutines = sMain.FieldType.GetField("m_CoroutinesStack", Private);
        static readonly FieldInfo sValueStack = sMain.FieldType.GetField("m_ValueStack", Private);
        static readonly MethodInfo sCrop = sValueStack.FieldType.GetMethod("CropAtCount");

        /// Runs f; a Lua error becomes a LuaScriptException. MoonSharp leaves a failed call's function and
        /// arguments on the running processor's value stack, where a Lua caller (Lua -> C# -> Lua error caught in
        /// C#) would read them as its own: the stack is cut back to its height before the call, as lua_pcall does.
        internal static DynValue run(Script script, Func<DynValue> f)
        {
            object main = sMain.GetValue(script);
            var co = (IList)sCoroutines.GetValue(main);
            object stack = sValueStack.GetValue(co.Count > 0 ? co[co.Count - 1] : main);
            int height = ((ICollection<DynValue>)stack).Count;
            try {
                return f();
            } catch (InterpreterException e) {
                sCrop.Invoke(stack, new object[] { height });
                throw new LuaScriptException(e, script);
            }
        }

        /// The results of a call as C# values; null when Lua returned nothing.
        internal static object[] results(DynValue r)
        {
            if (r.Type == DataType.Tuple) return r.Tuple.Length == 0 ? null : r.Tuple.Select(v => v.ToObject()).ToArray();
            return r.Type == DataType.Void ? null : new[] { r.ToObject() };
        }
    }

    public class LuaFunction : LuaBase
    {
        /// Non-zero: error messages carry the Lua call stack; 0: the bare message.
        public static int gErrFunc = LuaState.gErrFunc;

        internal LuaFunction(DynValue lua) : base(lua)
        {
        }

        public object[] Call(params object[] args)
        {
            Script s = lua.Function.OwnerScript;
            return results(run(s, () => s.Call(lua, args ?? new object[0])));
        }
    }

    public class LuaTable : LuaBase
    {
        internal LuaTable(DynValue lua) : base(lua)
        {
        }

        public object this[object key] {
            get { return lua.Table.Get(key).ToObject(); }
            set { lua.Table[key] = value; }
        }

        public ICollection Keys {
            get { return lua.Table.Keys.Select(v => v.ToObject()).ToList(); }
        }

        public ICollection Values {
            get { return lua.Table.Values.Select(v => v.ToObject()).ToList(); }
        }
    }

    public class LuaScriptException : Exception
    {
        public LuaScriptException(string message) : base(message)
        {
        }

        /// The Lua error message, with the call stack while LuaFunction.gErrFunc is non-zero.
        internal LuaScriptException(InterpreterException e, Script script) : base(message(e, script), e)
        {
        }

        static string message(InterpreterException e, Script script)
        {
            // An error of a Lua function called from C# called from Lua: its message already has the whole stack.
            if (e.InnerException is LuaScriptException) return e.InnerException.Message;
            string msg = e.DecoratedMessage ?? e.Message;
            if (LuaFunction.gErrFunc == 0 || e.CallStack == null) return msg;
            return msg + "\nstack traceback:" + string.Concat(e.CallStack.Select(w =>
                "\n\t" + (w.Location == null ? "[C]" : w.Location.FormatLocation(script)) + ": in " + (w.Name ?? "?")));
        }
    }
}
