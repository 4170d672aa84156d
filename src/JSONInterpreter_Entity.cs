using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using ZENVORIA.Logging;
using GolemArcana;
using ActionEngine;

/// <summary>
/// Reads a figure's content file into the figure: "abilities" and "passiveAbility" become the
/// figure's abilities, a golem's "movement" its movement types, and every other key sets the
/// field of that name on the figure or a base class.
/// </summary>
public class JSONInterpreter_Entity
{
	public static void Interpret(Hashtable json, AbstractActor target, ParticipantType participantType, ActionEnvironment environment)
	{
		ILog log = Logger.GetLogger("JSONInterpreter.Entity");
		if (json == null)
		{
			log.Error("Cannot interpret NULL JSON for " + participantType);
			return;
		}

		Type targetType = target.GetType();
		IDictionaryEnumerator enumerator = json.GetEnumerator();
		while (enumerator.MoveNext())
		{
			string key = (string)enumerator.Key;
			object value = enumerator.Value;

			if (key == "abilities")
			{
				foreach (Hashtable abilityJson in (ArrayList)value)
				{
					// An ability named "none", in any case, is a placeholder and is not added.
					string abilityName = string.Empty;
					if (abilityJson.ContainsKey("uiRep"))
					{
						abilityName = (string)((Hashtable)abilityJson["uiRep"])["name"];
					}
					if (abilityName.ToLower() == "none")
					{
						log.Warn("Not adding the ability for " + participantType + " called NONE");
						continue;
					}
					Ability ability = new Ability((ICombatParticipant)target);
					ability.FromJSON(environment, abilityJson);
					target.AddAbility(ability);
				}
				continue;
			}
			if (key == "passiveAbility")
			{
				Ability passive = new Ability((ICombatParticipant)target);
				passive.FromJSON(environment, (Hashtable)value);
				target.AddPassiveAbility(passive);
				continue;
			}
			if (key == "movement" && target is Golem)
			{
				foreach (Hashtable movementJson in (ArrayList)value)
				{
					((Golem)target).AddMovementType(movementJson);
				}
				continue;
			}

			FieldInfo field = Utilities.GetFieldComprehensive(key, targetType);
			if (field == null)
			{
				log.Warn(participantType + ": could not find field " + key);
				continue;
			}
			SetField(field, target, value, log);
		}
	}

	private static void SetField(FieldInfo field, object target, object value, ILog log)
	{
		Type fieldType = field.FieldType;
		Type valueType = value.GetType();

		if (fieldType == typeof(UIRep))
		{
			field.SetValue(target, JSONInterpreter_Structs.InterpretUIRep((Hashtable)value));
		}
		else if (fieldType == typeof(VisRep))
		{
			field.SetValue(target, JSONInterpreter_Structs.InterpretVisRep((Hashtable)value));
		}
		else if (fieldType == typeof(Footprint))
		{
			field.SetValue(target, JSONInterpreter_Structs.InterpretFootprint((Hashtable)value));
		}
		else if (fieldType == typeof(Cost))
		{
			field.SetValue(target, JSONInterpreter_Structs.InterpretCost((Hashtable)value));
		}
		else if (fieldType == typeof(Statistic<int>))
		{
			// Numbers arrive as double and are truncated; the statistic runs from 0 up.
			field.SetValue(target, new Statistic<int>((int)(double)value, 0, int.MaxValue));
		}
		else if (fieldType.IsGenericType && (fieldType.GetGenericTypeDefinition() == typeof(Statistic<>) || fieldType.GetGenericTypeDefinition() == typeof(StatisticSimple<>)))
		{
			// Statistics of other kinds (bool, an enum) start at the value read.
			object start = ReadValue(fieldType.GetGenericArguments()[0], value, field.Name, log);
			if (start != null)
			{
				field.SetValue(target, Activator.CreateInstance(fieldType, start));
			}
		}
		else if (fieldType.IsArray || (fieldType.IsGenericType && fieldType.GetGenericTypeDefinition() == typeof(List<>)))
		{
			Type elementType = fieldType.IsArray ? fieldType.GetElementType() : fieldType.GetGenericArguments()[0];
			ArrayList items = (ArrayList)value;
			IList list = fieldType.IsArray ? (IList)Array.CreateInstance(elementType, items.Count) : (IList)Activator.CreateInstance(fieldType);
			for (int i = 0; i < items.Count; i++)
			{
				object item = ReadValue(elementType, items[i], field.Name, log);
				if (fieldType.IsArray)
				{
					list[i] = item;
				}
				else
				{
					list.Add(item);
				}
			}
			field.SetValue(target, list);
		}
		else if (fieldType.IsEnum)
		{
			object enumValue = ReadValue(fieldType, value, field.Name, log);
			if (enumValue != null)
			{
				field.SetValue(target, enumValue);
			}
		}
		else
		{
			JSONInterpreter_Simple.TrySetValueType(field, target, value, fieldType, valueType, log);
		}
	}

	/// <summary>
	/// A JSON value as the given type: enums by member name, numbers converted; null when it does
	/// not fit.
	/// </summary>
	private static object ReadValue(Type type, object value, string fieldName, ILog log)
	{
		if (type.IsEnum)
		{
			if (!(value is string))
			{
				log.Warn(fieldName + ": " + type.Name + " expected a string value, received " + value.GetType().Name);
				return null;
			}
			return Enum.Parse(type, (string)value);
		}
		if (value is double && type != typeof(double))
		{
			return Convert.ChangeType(value, type);
		}
		if (!type.IsInstanceOfType(value))
		{
			log.Warn(fieldName + ": type mismatch. Expected " + type.Name + ", received " + value.GetType().Name);
			return null;
		}
		return value;
	}
}
