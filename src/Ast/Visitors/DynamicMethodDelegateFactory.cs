/*
 * Builds a delegate that takes a target and one argument as objects and calls a reflected
 * one-parameter method, unboxing value-type arguments and boxing value-type results.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;

namespace Dorlalix.Fore.Ast.Visitors
{
	internal class DynamicMethodDelegateFactory
	{
		public static DynamicDelegateMethod Create(MethodInfo method)
		{
			var pi = method.GetParameters();
			Type[] pt = new Type[] {typeof(object), typeof(object) };
			DynamicMethod m = new DynamicMethod(
									"",
									typeof(object),
									pt,
									typeof(DynamicMethodDelegateFactory));
			ILGenerator il = m.GetILGenerator();
			
			// For instance methods argument 0 is the receiver; static methods ignore it.
			if (!method.IsStatic)
			{
				il.Emit(OpCodes.Ldarg_0);
			}
			
			il.Emit(OpCodes.Ldarg_1);
			
			// Only the first parameter is loaded, so the method must take exactly one.
			var pt0 = pi[0].ParameterType;
			
			if (pt0.IsValueType)
				il.Emit(OpCodes.Unbox_Any, pt0);
			
			if (method.IsFinal || method.IsStatic) 
				il.Emit(OpCodes.Call, method);
			else 
				il.Emit(OpCodes.Callvirt, method);

			// Void methods push null so the delegate always returns an object.
			if (method.ReturnType != typeof(void))
			{
				if (method.ReturnType.IsValueType)
					il.Emit(OpCodes.Box, method.ReturnType);
			}
			else
				il.Emit(OpCodes.Ldnull);
			
			il.Emit(OpCodes.Ret);
			
			return (DynamicDelegateMethod)m.CreateDelegate(typeof(DynamicDelegateMethod));
		}

	}
}
