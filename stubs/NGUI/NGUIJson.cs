// Stands in for the NGUI UI toolkit: its JSON writer, handing the writing on to System.Text.Json.
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

public static class NGUIJson {
	/// <summary>
	/// Writes a value as JSON: dictionaries (Hashtable, Dictionary) as objects, lists as arrays, strings, numbers,
	/// booleans and null as themselves; anything else as its string form. Returns null when it can't be written.
	/// </summary>
	public static string jsonEncode( object json ) {
		try {
			using( MemoryStream stream = new MemoryStream() ) {
				using( Utf8JsonWriter writer = new Utf8JsonWriter( stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping } ) ) {
					WriteValue( writer, json );
				}
				return Encoding.UTF8.GetString( stream.ToArray() );
			}
		}
		catch( Exception ) {
			return null;
		}
	}

	private static void WriteValue( Utf8JsonWriter writer, object value ) {
		if( value == null ) {
			writer.WriteNullValue();
		}
		else if( value is string s ) {
			writer.WriteStringValue( s );
		}
		else if( value is char c ) {
			writer.WriteStringValue( c.ToString() );
		}
		else if( value is bool b ) {
			writer.WriteBooleanValue( b );
		}
		else if( value is Enum ) {
			writer.WriteStringValue( value.ToString() );
		}
		else if( value is int || value is long || value is short || value is sbyte ) {
			writer.WriteNumberValue( Convert.ToInt64( value ) );
		}
		else if( value is uint || value is ulong || value is ushort || value is byte ) {
			writer.WriteNumberValue( Convert.ToUInt64( value ) );
		}
		else if( value is float f ) {
			writer.WriteNumberValue( f );
		}
		else if( value is double d ) {
			writer.WriteNumberValue( d );
		}
		else if( value is decimal m ) {
			writer.WriteNumberValue( m );
		}
		else if( value is IDictionary dict ) {
			writer.WriteStartObject();
			foreach( DictionaryEntry entry in dict ) {
				writer.WritePropertyName( entry.Key.ToString() );
				WriteValue( writer, entry.Value );
			}
			writer.WriteEndObject();
		}
		else if( value is IEnumerable list ) {
			writer.WriteStartArray();
			foreach( object item in list ) {
				WriteValue( writer, item );
			}
			writer.WriteEndArray();
		}
		else {
			writer.WriteStringValue( value.ToString() );
		}
	}
}
