using System;
using System.Linq;
using System.Reflection;
using System.Collections;
using ZENVORIA.Logging;


public class JSONInterpreter_Simple
{
	/// <summary>
	/// Copies values whose runtime type exactly matches the field type. Numbers from JSON arrive as
	/// double, so int or float fields are rejected with a warning here.
	/// </summary>
	public static void Interpret(Hashtable json, object target)
	{
		ILog logger = Logger.GetLogger("JSONInterpreter.Simple");

		Type targetType = target.GetType();
		IDictionaryEnumerator enumerator = json.GetEnumerator();
		while (enumerator.MoveNext())
		{
			String jsonKey = (String)enumerator.Key;
			Object jsonValue = enumerator.Value;

			FieldInfo targetField = targetType.GetField(jsonKey);
			if (targetField == null)
			{
				logger.Warn("Could not find field " + jsonKey);
				continue;
			}

			Type fieldType = targetField.FieldType;
			if (jsonValue == null)
			{
				logger.Warn("Null value for field " + jsonKey);
				continue;
			}
			Type jsonType = jsonValue.GetType();


			// recurse into any structs/objects encountered
			if (jsonType == typeof(Hashtable))
			{
				// A nested table is applied to the field's own object, which is then stored back
				// into the field (needed for structs, which are copied when read).
				object fieldValue = targetField.GetValue(target);
				if (fieldValue == null)
				{
					fieldValue = Activator.CreateInstance(fieldType);
				}
				Interpret((Hashtable)jsonValue, fieldValue);
				targetField.SetValue(target, fieldValue);
				continue;
			}
			else if (fieldType != jsonType)
			{
				logger.Warn("Type mismatch. Expected: " + fieldType.Name + ", Received: " + jsonType.Name);
				continue;
			}

			targetField.SetValue(target, jsonValue);
		}
	}

    /// <summary>
    /// Attempts to convert the value from it's input type to the
    /// target variable's type, with safety checking along the way.
    /// </summary>
    /// <param name="field">field.</param>
    /// <param name="value">Value.</param>
    public static void TrySetValueType( FieldInfo field, object target, object value, System.Type field_type, System.Type value_type, ILog log = null )
    {
        if( log == null )
        {
            log = Logger.GetLogger( "JSONInterpreter.Simple" );
        }

        // Any double fits int, float or double fields; other types must match exactly.
        bool isMismatch = (field_type != value_type);
        if( value_type == typeof(double) )
        {
            if( field_type == typeof(int) || field_type == typeof(float) || field_type == typeof(double) )
            {
                isMismatch = false;
            }
            else
            {
                isMismatch = true;
            }
        }

        if( isMismatch )
        {
            log.Warn( field.Name + ": Type mismatch. Expected: " + field_type.Name + ", Received: " + value_type.Name );
            return;
        }

        // ChangeType rounds doubles to int rather than truncating, so 2.5 becomes 2 and 3.5
        // becomes 4; values outside int range throw OverflowException.
        field.SetValue( target, System.Convert.ChangeType( value, field_type ) );
    }
}
