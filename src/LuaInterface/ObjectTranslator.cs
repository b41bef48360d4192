/*
 * Two adapters each pair an ObjectTranslator with a target type, and their extractGenerated
 * methods pass the Lua value at a stack position to CodeGeneration.Instance to build a delegate or
 * class instance of that type.
 */
using System;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using LuaInterface;
using UnityEngine;


namespace LuaInterface
{
class DelegateGenerator
{	
	ObjectTranslator translator;
	Type delegateType;
	
	public DelegateGenerator(ObjectTranslator translator,Type delegateType)
	{
		this.translator=translator;
		this.delegateType=delegateType;
	}
				
	public object extractGenerated(IntPtr luaState,int stackPos) 
	{
		// The translator first reads the Lua function at stackPos, and the stored delegateType
		// decides the delegate shape.
		return CodeGeneration.Instance.GetDelegate(delegateType,translator.getFunction(luaState,stackPos));
	}
}

class ClassGenerator
{	
	ObjectTranslator translator;
	Type klass;
	
	public ClassGenerator(ObjectTranslator translator,Type klass)
	{
		this.translator=translator;
		this.klass=klass;
	}
				
	public object extractGenerated(IntPtr luaState,int stackPos) 
	{
		return CodeGeneration.Instance.GetClassInstance(klass, translator.getTable(luaState, stackPos));
	}
  }
}
