// Stand-in for LuaInterface (the Lua binding for Unity): ObjectTranslator (values on a LuaState's stack as
// LuaFunction/LuaTable) and CodeGeneration (C# delegates and interface instances backed by Lua).
namespace LuaInterface
{
    using System;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Reflection;

    public class ObjectTranslator
    {
        /// Stack positions count from 1 at the bottom, or from -1 at the top.
        static object at(IntPtr luaState, int stackPos)
        {
            var stack = LuaState.of(luaState).stack;
            int i = stackPos > 0 ? stackPos - 1 : stack.Count + stackPos;
            return i >= 0 && i < stack.Count ? stack[i].ToObject() : null;
        }

        public LuaFunction getFunction(IntPtr luaState, int stackPos)
        {
            return at(luaState, stackPos) as LuaFunction;
        }

        public LuaTable getTable(IntPtr luaState, int stackPos)
        {
            return at(luaState, stackPos) as LuaTable;
        }
    }

    public class CodeGeneration
    {
        public static readonly CodeGeneration Instance = new CodeGeneration();

        /// The first Lua result as a value of type t (the default value when there is none).
        static object result(object[] r, Type t)
        {
            object v = r == null || r.Length == 0 ? null : r[0];
            if (t == typeof(void)) return null;
            if (v == null) return t.IsValueType ? Activator.CreateInstance(t) : null;
            return t.IsInstanceOfType(v) ? v : Convert.ChangeType(v, t);
        }

        /// A delegate of delegateType that calls luaFunc with its arguments.
        public Delegate GetDelegate(Type delegateType, LuaFunction luaFunc)
        {
            MethodInfo invoke = delegateType.GetMethod("Invoke");
            var ps = invoke.GetParameters().Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
            Expression call = Expression.Call(Expression.Constant(luaFunc), typeof(LuaFunction).GetMethod("Call"),
                Expression.NewArrayInit(typeof(object), ps.Select(p => Expression.Convert(p, typeof(object)))));
            call = Expression.Call(typeof(CodeGeneration).GetMethod("result", BindingFlags.NonPublic | BindingFlags.Static), call, Expression.Constant(invoke.ReturnType));
            if (invoke.ReturnType != typeof(void)) call = Expression.Convert(call, invoke.ReturnType);
            return Expression.Lambda(delegateType, call, ps).Compile();
        }

        /// An instance of the interface klass whose methods call the functions of the same name in
        /// luaTable, with the table as first argument. Classes are not supported.
        public object GetClassInstance(Type klass, LuaTable luaTable)
        {
            if (!klass.IsInterface) throw new NotSupportedException("Lua instance of class " + klass);
            object o = DispatchProxy.Create(klass, typeof(TableProxy));
            ((TableProxy)o).table = luaTable;
            return o;
        }

        class TableProxy : DispatchProxy
        {
            internal LuaTable table;

            protected override object Invoke(MethodInfo method, object[] args)
            {
                var fn = table[method.Name] as LuaFunction;
                if (fn == null) throw new LuaScriptException("no Lua function " + method.Name);
                return result(fn.Call(new object[] { table }.Concat(args ?? new object[0]).ToArray()), method.ReturnType);
            }
        }
    }
}
