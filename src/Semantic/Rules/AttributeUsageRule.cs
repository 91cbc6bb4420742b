using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Dorlalix.Fore.Ast;
using Dorlalix.Fore.CodeGen;
using Dorlalix.Fore.Semantic.Rules;

namespace Dorlalix.Fore.Semantic.Rules
{
	/// <summary>
	/// В этом классе определяем, что модификатор соответсвует target
	/// если и параметры , то определяем , что AttribParams совпадает с параметрами конструктора 
	/// Формируем список установленные параметры-проверяем , что параметры знаяения присваивались 
    /// <seealso cref="http://msdn.microsoft.com/en-us/library/system.attributeusageattribute.aspx"/>
	/// </summary>
	internal class AttributeUsageRule : ISemanticRule<AttribDecl>
	{
		/// <summary>
		/// Maps each declared attribute target to the CLR target flags it may match; Type covers
		/// every kind of type declaration, so any one bit in ValidOn is enough.
		/// </summary>
		private static readonly Dictionary<Targets, AttributeTargets> transformation = InitTransformation();

		/// <summary>
		/// Возвращает сопоставление типов объявления атрибутов.
		/// </summary>
		/// <returns></returns>
		private static Dictionary<Targets, AttributeTargets> InitTransformation()
		{
			return new Dictionary<Targets, AttributeTargets>
			{
				{ Targets.Field, AttributeTargets.Field},
				{ Targets.Event, AttributeTargets.Event},
				{ Targets.Method, AttributeTargets.Method},
				{ Targets.Param, AttributeTargets.Parameter},
				{ Targets.Property, AttributeTargets.Property},
				{ Targets.Return, AttributeTargets.ReturnValue},
				{ Targets.Type, AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Interface | AttributeTargets.Delegate},
				{ Targets.Assembly, AttributeTargets.Assembly},
				{ Targets.Module, AttributeTargets.Module}
			};
		}

		/// <summary>
		/// Ecли при вызове используется недопустимый target, то Компилятор Fore выдает ошибку компиляции, а Roslyn - предупреждение.
		/// Если свойство AttributeUsageAttribute.AllowMultiple равно false, 
		/// такой атрибут может (кроме случая target=assembly) использоваться лишь единожды на данном элементе, 
		//  в противном случае компилятор Fore выдает ошибку, а Roslyn - предупреждение.
		/// </summary>
		/// <param name="compilationInfo"></param>
		/// <param name="node"></param>
		/// <returns></returns>
		private static bool CheckTargets(CompilationInfo compilationInfo, AttribDecl node)
		{
			// For CLR attribute types the allowed targets and AllowMultiple come from the
			// AttributeUsageAttribute on the CLR type itself.
			if (node.AttributeType.IsSystem)
			{
				// Indexing [0] assumes the attribute class or a base carries
				// AttributeUsageAttribute; the inherit flag lets a base class supply it.
				AttributeUsageAttribute attribUsage =
					(AttributeUsageAttribute)node.AttributeType.ClrType.GetCustomAttributes(typeof(AttributeUsageAttribute), true)[0];

				node.AllowMultiple = attribUsage.AllowMultiple;

				// The target is accepted if any mapped flag overlaps ValidOn, e.g. Type
				// (Class|Struct|...) against ValidOn=Class gives nonzero.
				if ((transformation[node.Target] & attribUsage.ValidOn) == 0)
				{
					compilationInfo.AddErrorMessage("ExpectedAttributeTarget", null, node.Location, node);
					return false;
				}
			}

            // The name match ignores case; the first parameter must be a string constant,
            // otherwise the cast throws or an empty parameter list throws on index.
            if (String.Compare(node.Name.ToString(), "AssemblyVersion", true) == 0)
            {
                compilationInfo.VersionInfo = (string)node.Parameters[0].ParamValue.ConstantValue;                
            }

			// Attribute types declared in the script are checked against their own AttributeUsage
			// declaration, found by name.
			if (node.AttributeType.IsInternal)
			{
				Predicate<AttribDecl> predicate = delegate(AttribDecl attrib)
				{
					// A prefix match ignoring case; this test already accepts every name the
					// second test accepts.
					if (attrib.Name.Names.Count == 1 && attrib.Name.Names[0].StartsWith("AttributeUsage", true, CultureInfo.InvariantCulture))
					{
						return true;
					}
                    if (attrib.Name.Names.Count == 1 && attrib.Name.Names[0].StartsWith("AttributeUsageAttribute", true, CultureInfo.InvariantCulture))
                    {
                        return true;
                    }
					return false;
				};

				// If the script type has no AttributeUsage, no target or multiplicity check is
				// made here.
				AttribDecl attribUsage = (node.AttributeType.ForeType.Attributes as List<AttribDecl>).Find(predicate);
				if (attribUsage != null)
				{
					Predicate<AttribParams> predicate1 = delegate(AttribParams attrib)
					{
						if (String.Compare(attrib.ParamName, "AllowMultiple", true) == 0)
						{
							return true;
						}
						return false;
					};

					// AllowMultiple is taken only from a boolean literal; any other expression
					// leaves the value unchanged.
					AttribParams allowMultiple = (attribUsage.Parameters as List<AttribParams>).Find(predicate1);
					if (allowMultiple != null)
					{
						var constant = allowMultiple.ParamValue as BoolLiter;
						if (constant != null)
						{
							node.AllowMultiple = (bool)constant.ConstantValue;
						}
					}

					// The first argument must be positional and name the target; an empty
					// parameter list throws here.
					AttribParams attributeParam = attribUsage.Parameters[0];
					if (!String.IsNullOrEmpty(attributeParam.ParamName))
					{
						compilationInfo.AddErrorMessage("WrongAttributeParam", attributeParam.Location, node, attribUsage.OriginalValue);
						return false;
					}

					FieldAccessExpr fieldAccess = null;
					if (attributeParam.ParamValue is FieldAccessExpr)
					{
						fieldAccess = (FieldAccessExpr)attributeParam.ParamValue;
					}
					else
					{
						compilationInfo.AddErrorMessage("WrongAttributeParam", attributeParam.Location, node, attribUsage.OriginalValue);						
						return false;
					}

					// Only a CLR field, such as an AttributeTargets member, can be read at compile
					// time; its value is read as a static field.
					if (fieldAccess.FieldDescriptor.IsSystem)
					{
						FieldInfo fieldInfo = fieldAccess.FieldDescriptor.ClrField;
						AttributeTargets attribTargets = (AttributeTargets)fieldInfo.GetValue(null);

						if ((transformation[node.Target] & attribTargets) == 0)
						{
							compilationInfo.AddErrorMessage("ExpectedAttributeTarget", null, node.Location, node);
							return false;
						}
					}
					else
					{
						// This reports the error but does not return false, so the remaining
						// checks still run.
						compilationInfo.AddErrorMessage("WrongUsage", attribUsage.Location, node, attribUsage.OriginalValue);						
					}
				}
			}

			// Unresolved types are reported after the target checks so that a failed target check
			// returns before this point.
			if (node.AttributeType.IsUndefined || node.AttributeType.IsUnresolved)
			{
				compilationInfo.AddErrorMessage("UnknownObject", null, node.AttributeType.Location, node);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Проверка корректной передачи параметров конструктору атрибута.
		/// Конструктор атрибута должен быть открытым.
		/// В конструкторе атрибута не может быть параметров по ссылке.
		/// Действительные тип и диапазон значений позиционных параметров ограничен тем, что must be supported by common language runtime first-class representation of an attribute type.
		/// Соответственно, true, а также константы типа System.Type следует однозначно преобразовать в значения типов:
		/// Логический, Char, Byte, Int16, Int32, Int64, Single, Double, String , Enum или Object
		/// </summary>
		/// <param name="compilationInfo"></param>
		/// <param name="node"></param>
		/// <returns></returns>
		private static bool CheckParams(CompilationInfo compilationInfo, AttribDecl node)
		{
			// An empty array selects the parameterless constructor when no positional arguments
			// are given.
			TypeDescriptor[] constructorParams = new TypeDescriptor[0];
			AttribParams[] NamedParams = null;
			int count = -1;

			if (node.Parameters.Count > 0)
			{
				//Check if parameters are constant
				foreach (AttribParams attrParam in node.Parameters)
				{
					// Attribute arguments must be compile-time values: literals, constants or
					// field accesses.
					bool paramsIsLiteralOrConstantOrField = (attrParam.ParamValue is LiteralExpr || attrParam.ParamValue is ConstAccessExpr || attrParam.ParamValue is FieldAccessExpr);
					if (!paramsIsLiteralOrConstantOrField)
					{
						compilationInfo.AddErrorMessage("WrongAttributeParam", attrParam.Location, attrParam, attrParam.OriginalValue);
						return false;
					}
				}
				
				// Positional arguments come before named ones; the index of the first named
				// argument is the number of positional arguments.
				Predicate<AttribParams> positionchecking = delegate(AttribParams attribParam) { return attribParam.ParamName != null; };
				count = (node.Parameters as List<AttribParams>).FindIndex(positionchecking);
				if (count < 0)
				{
					count = node.Parameters.Count;
				}

				if (count > 0)
				{
					constructorParams = new TypeDescriptor[count];

					for (int i = 0; i < count; i++)
					{
						constructorParams[i] = node.Parameters[i].ParamValue.Descriptor;
					}
				}

				if (count < node.Parameters.Count)
				{
					NamedParams = new AttribParams[node.Parameters.Count - count];

					for (int i = 0, j = count; j < node.Parameters.Count; j++, i++)
					{
						NamedParams[i] = node.Parameters[j];
					}
				}
			}

			// The constructor is chosen by the descriptors of the positional argument types.
			ConstructorDescriptor constructorDescriptor = node.AttributeType.GetConstructor(constructorParams);

			if (constructorDescriptor != null)
			{
				for (var i = 0; i < constructorDescriptor.FormalParametersCount; i++)
				{
					// A constructor with var or out parameters cannot be used for an attribute, so
					// it is treated as not found.
					if (constructorDescriptor.ParamModifer(i) == Dorlalix.Fore.Ast.ParamModifier.Var ||
						constructorDescriptor.ParamModifer(i) == ParamModifier.Out)
					{
						constructorDescriptor = null;
						break;
					}
				}
			}

			if (constructorDescriptor == null)
			{
				compilationInfo.AddErrorMessage("ConstructorNotFound", null, node.Location, node);
				return false;
			}

			if (NamedParams != null)
			{
				bool distribution = false;
				for (int i = 0; i < NamedParams.Length; i++)
				{
					BindingFlags bindinfFlags = BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public;
					PropertyDescriptor propertyDescriptor = node.AttributeType.GetProperty(NamedParams[i].ParamName, bindinfFlags, Modifers.None, null);
					if (propertyDescriptor != null)
					{						
						// A named argument needs a property with both get and set; only this case
						// fails the rule, while a type mismatch or unknown name only adds a
						// message.
						if (propertyDescriptor.GetMethod == null || propertyDescriptor.SetMethod == null)
						{
							distribution = true;
							compilationInfo.AddErrorMessage("NotValidnamedParametr", NamedParams[i].Location, node, propertyDescriptor.Name.ToString());
						}
						else
						{
							TypeDescriptor type = propertyDescriptor.GetMethod.ReturnType();
							TypeDescriptor paramType = NamedParams[i].ParamValue.Descriptor;
							if (!CastUtil.IsCastAvailable(type, paramType, false))
							{
								compilationInfo.AddErrorMessage("NamedAttributeParamNotFuond", NamedParams[i].Location, node, NamedParams[i].ParamName);					
							}
						}
					}
					else
					{
						compilationInfo.AddErrorMessage("NamedAttributeParamNotFuond", NamedParams[i].Location, node, NamedParams[i].ParamName);
					}
				}

				if (distribution)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Проверить, является ли node атрибутом компиляции.
		/// </summary>
		/// <param name="compilationInfo">Контейнер результатов компиляции</param>
		/// <param name="node">Проверяемый узел</param>
		/// <returns>Является ли node атрибутом компиляции</returns>
		public bool ApplyRule(CompilationInfo compilationInfo, AttribDecl node)
		{
			// A non-short-circuit & so that both checks run and report their diagnostics even when
			// the first one fails.
			return CheckTargets(compilationInfo, node) & CheckParams(compilationInfo, node);
		}
	}
}
