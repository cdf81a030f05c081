using UnityEngine;
using System;
using System.Text;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
#if !UNITY_WINRT
using System.Runtime.Serialization;
#endif

public class ParseErrorExeption : Exception {
	protected string text;
	
	public ParseErrorExeption() {
		text = "ParseErrorException!";
	}
	public ParseErrorExeption(byte[] data, int index) {
		fillText(data, index);
	}

	void fillText(byte[] data, int index) {
		int lines = 1;
		int ln = 0;
		for(int s=0; s < index; s++) {
			if(data[s] == '\n') {
				lines++;
				ln=s;
			}
		}

		text = "Error on line: " + lines.ToString() + " Char: " + (index-ln).ToString();
	}
	public override string ToString() {
		return text;
	}
}
public class ConsumeParseErrorExeption : ParseErrorExeption {
	public ConsumeParseErrorExeption(byte[] data, int index, string value) : base(data, index) {
		text += "\nExpected: " + value.ToString();
	}
}
public class JSONObject : Attribute {
	public JSONObject() { }
}
public class JSONMember : Attribute {
	public JSONMember() { }
}
#if !UNITY_WINRT
[Serializable]
#endif
public class Json :
#if !UNITY_WINRT
	ISerializable
#else
	object
#endif
{
	[NonSerialized] public object _value = null;

	public Json() {
		_value = new Hashtable();
	}

	public Json(object value) {
		_value = value;
	}

#if !UNITY_WINRT
	// this constructor is required for the Deserialize: important use "(Json)info.GetValue("data", typeof(Json));"
	public Json(SerializationInfo si, StreamingContext context) {
		Debug.Log("Get To DeSerialization!");
		string result = (string)si.GetValue("result", typeof(string));
		_value = JSON.Decode(result);
	}
	
	// this function is required for the GetData: important use: "info.AddValue("data", ItemList);"
	void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context) {
		Debug.Log("Get To Serialization!");
		info.SetType(typeof(Json)); // must used for SerializationException
		string result = JSON.Encode((Hashtable)_value);
		info.AddValue("result", result);
	}
#endif
	
	public object this[string key] {
		get {
			return ((Hashtable)_value)[key];
		}
		set {
			if(_value.GetType() == typeof(Hashtable))	{
				((Hashtable)_value)[key] = value;
			}
		}
	}
	public object this[int key] {
		get {
			return ((ArrayList)_value)[key];
		}
		set {
			if(_value.GetType() == typeof(ArrayList))	{
				((ArrayList)_value)[key] = value;
			}
		}
	}
}
public class JSON {
	public JSON() { }
	
	public static object Find(Hashtable obj, string path) {
		object r = null;
		if(path[0] == '/') {
			path = path.Substring(1);
		}
		string[] key_list = path.Split('/');

		for(int s=0; s < key_list.Length; s++) {
			r = obj[ key_list[s] ];
			if(r is Hashtable) {
				obj = (Hashtable)r;
			} else {
				if(s < key_list.Length-1) r = null;
				break;
			}
		}

		return(r);
	}

	public static T Find<T>(Hashtable obj, string path) {
		return (T)(Find(obj, path, typeof(T)) ?? default(T));
	}

	public static object Find(Hashtable obj, string path, System.Type type) {
		object r = null;
		if(path[0] == '/') {
			path = path.Substring(1);
		}
		string[] key_list = path.Split('/');
		
		for(int s=0; s < key_list.Length; s++) {
			r = obj[ key_list[s] ];
			if(r is Hashtable) {
				obj = (Hashtable)r;
			} else {
				if(s < key_list.Length-1) r = null;
				break;
			}
		}

		if(r == null || r.GetType() == type) {
			return(r);
		} else if(r.GetType() == typeof(double)) {
			if(type == typeof(float))	{
				return(Convert.ToSingle(r));
			} else if(type == typeof(int))	{
				return(Convert.ToInt32(r));
			} else {
				Debug.Log("Arg["+type+"] != Result["+r.GetType()+"]");
			}
		} else {
			Debug.Log("Arg["+type+"] != Result["+r.GetType()+"]");
		}

		return null;
	}
		
	// FileLoad and Decode
	public static Hashtable Load(string filename) {
		FileStream file = File.Open(filename, FileMode.Open);
		
		byte[] data = new byte[file.Length];
		file.Read(data, 0, data.Length);
		file.Close();
		
		return Decode(data);
	}

	public static bool ObjectExists(string filename) {
#if UNITY_WINRT
		return File.Exists(@filename);
#else
		return File.Exists(filename);
#endif
	}
	public static bool LoadObject(string filename, object obj) {
		#if !UNITY_WINRT
		if(ObjectExists(filename) == false) {
			return false;
		}
		#endif

		FileStream file = File.Open(filename, FileMode.Open);
		
		byte[] data = new byte[file.Length];
		file.Read(data, 0, data.Length);
		file.Close();

		DecodeObject(data, obj);

		return true;
	}

	public static Hashtable Decode(string strData) {
		byte[] data = new UTF8Encoding().GetBytes(strData);
		return Decode(data);
	}
	public static Hashtable Decode(byte[] data) {
		int idx = 0;
		Hashtable ret = null;
		try {
			ret = ParseObject(data, ref idx);
		} catch(ParseErrorExeption e) {
			Debug.LogError(e.ToString());
			Debug.DebugBreak();
		}
		
		return ret;
	}
	
	public static void DecodeObject(byte[] data, object obj) {
		Hashtable hs = Decode(data);
		if(hs != null) DecodeObjectInternal(hs, obj);
	}
	
	public static void DecodeObjectInternal(Hashtable ht, object obj) {
		Type type = obj.GetType();
		
		foreach(FieldInfo field in type.GetFields(BindingFlags.NonPublic|BindingFlags.Instance|BindingFlags.Public)) {
			foreach(Attribute attr in field.GetCustomAttributes(false)) {
				if(attr.GetType() == typeof(JSONObject)) {
					if(ht.ContainsKey(field.Name)) {
						object v = ht[field.Name];
						if(v == null)
						{
							field.SetValue(obj, v);
						}
						else if(v.GetType() == typeof(Hashtable))
						{
							object child = field.GetValue(obj);
							if(child == null) {
								ConstructorInfo ctor = field.FieldType.GetConstructor(Type.EmptyTypes);
								child = ctor.Invoke(null);
							}
							
							DecodeObjectInternal((Hashtable)ht[field.Name], child);
							
							field.SetValue(obj, child);
						}
					}
				} else if(attr.GetType() == typeof(JSONMember)) {
					if(ht.ContainsKey(field.Name)) {
						object v = ht[field.Name];
						Type fieldType = field.FieldType;
						if(v == null) {
							field.SetValue(obj, v);
						} else if(v.GetType() == typeof(double)) {
							if(field.GetValue(obj).GetType() == typeof(int))	{
								field.SetValue(obj, Convert.ToInt32(v));
							} else if(field.GetValue(obj).GetType() == typeof(float))	{
								field.SetValue(obj, ((float)((double)v)));
							} else {
								field.SetValue(obj, v);
							}
						} else if(v.GetType() == fieldType) {
							field.SetValue(obj, v);
						} else {
							// Error
							throw new ParseErrorExeption();
						}
					}
				}
			} // foreach attr
		} // foreach field
	}

	public static void Save(string filename, Hashtable jsonData) {
		string result = Encode(jsonData);
		Byte[] data = new UTF8Encoding().GetBytes(result);

		FileStream file = File.Open(filename, FileMode.Create);
		
		file.Write(data, 0, data.Length);
		file.Close();
	}
	public static void SaveObject(string filename, object obj) {
		string result = EncodeObject(obj);
		Byte[] data = new UTF8Encoding().GetBytes(result);

		FileStream file = File.Open(filename, FileMode.Create);
		
		file.Write(data, 0, data.Length);
		file.Close();
	}
	
	public static string Encode(Hashtable data) {
		StringBuilder sb = new StringBuilder();
		Serialize(ref sb, data, 0);	
		return sb.ToString();
	}

	public static string EncodeObject(object obj) {
		Hashtable ht = new Hashtable();
		EncodeObjectInternal(ht, obj);
		return Encode(ht);

	}
	
	public static void EncodeObjectInternal(Hashtable ht, object obj) {
		Type type = obj.GetType();
		
		foreach(FieldInfo field in type.GetFields(BindingFlags.NonPublic|BindingFlags.Instance|BindingFlags.Public)) {
			foreach(Attribute attr in field.GetCustomAttributes(false)) {
				if(attr.GetType() == typeof(JSONObject)) {
					object value = field.GetValue(obj);
					if(value == null) {
						Debug.Log(field.Name + ": Null, " + value);
						ht[field.Name] = value;
					} else {
						Hashtable child = new Hashtable();
						EncodeObjectInternal(child, value);
						ht[field.Name] = child;
					}
				} else if(attr.GetType() == typeof(JSONMember)) {
					object value = field.GetValue(obj);
					Type fieldType = field.FieldType;
					if(value == null) {
						ht[field.Name] = value;
					} else if(fieldType == typeof(double)) {
						ht[field.Name] = value;
					} else if(fieldType == typeof(int)) {
						ht[field.Name] = Convert.ToDouble(value);
					} else if(fieldType == typeof(float)) {
						ht[field.Name] = Convert.ToDouble(value);
					} else if(fieldType == typeof(string)) {
						ht[field.Name] = value;
					} else if(fieldType == typeof(bool)) {
						ht[field.Name] = value;
					} else if(fieldType == typeof(Hashtable)) {
						ht[field.Name] = value;
					} else if(fieldType == typeof(ArrayList)) {
						ht[field.Name] = value;
					} else {
						// Error
						throw new ParseErrorExeption();
					}
				}
			}
		}
	}


	// Dump Hashtable
	public static void Dump(Hashtable ht) {
		DumpHash(ht, 0);
	}

	static void DumpHash(Hashtable ht, int t) {
		foreach(string key in ht.Keys) {
			object value = ht[key];
			
			if(value == null) {
				Debug.Log(new string('\t', t) + "Key: " + key + ", value: null");
			} else if (value.GetType() == typeof(double)) {
				Debug.Log(new string('\t', t) + "Key: " + key + ", value: " + (double)value);
			} else if (value.GetType() == typeof(string)) {
				Debug.Log(new string('\t', t) + "Key: " + key + ", value: " + (string)value);
			} else if (value.GetType() == typeof(bool)) {
				Debug.Log(new string('\t', t) + "Key: " + key + ", value: " + (bool)value);
			} else if (value.GetType() == typeof(Hashtable)) {
				Debug.Log(new string('\t', t) + "Key: " + key + ", value: Hashtable");
				DumpHash((Hashtable)value, t+1);
			} else if (value.GetType() == typeof(ArrayList)) {
				Debug.Log(new string('\t', t) + "Key: " + key + ", value: ArrayList");
				DumpArray((ArrayList)value, t+1);
			} else {
				// Error
				throw new ParseErrorExeption();
			}
		}		
	}
	
	static void DumpArray(ArrayList al, int t) {
		for(int index=0; index < al.Count; index++) {
			object value = al[index];
			
			if(value == null) {
				Debug.Log(new string('\t', t) + "Key: " + index + ", value: null");
			} else if (value.GetType() == typeof(double)) {
				Debug.Log(new string('\t', t) + "Key: " + index + ", value: " + (double)value);
			} else if (value.GetType() == typeof(string)) {
				Debug.Log(new string('\t', t) + "Key: " + index + ", value: " + (string)value);
			} else if (value.GetType() == typeof(bool)) {
				Debug.Log(new string('\t', t) + "Key: " + index + ", value: " + (bool)value);
			} else if (value.GetType() == typeof(Hashtable)) {
				Debug.Log(new string('\t', t) + "Key: " + index + ", value: Hashtable");
				DumpHash((Hashtable)value, t+1);
			} else if (value.GetType() == typeof(ArrayList)) {
				Debug.Log(new string('\t', t) + "Key: " + index + ", value: ArrayList");
				DumpArray((ArrayList)value, t+1);
			} else {
				// Error
				throw new ParseErrorExeption();
			}
		}		
	}
	
	
	// Serialize
	static void Serialize(ref StringBuilder sb, Hashtable data, int indent) {
		sb.Append("{\n");
		foreach(string key in data.Keys) {
			sb.Append('\t', indent+1);
			sb.Append(key);
			sb.Append(" : ");
			SerializeObject(ref sb, data[key], indent+1);			
		}
		sb.Append('\t', indent);
		sb.Append("}");
	}

	static void SerializeArray(ref StringBuilder sb, ArrayList data, int indent) {
		sb.Append("[\n");
		foreach(object value in data) {
			sb.Append('\t', indent+1);
			SerializeObject(ref sb, value, indent+1);			
		}
		sb.Append('\t', indent);
		sb.Append("]");
	}
	
	static void SerializeObject(ref StringBuilder sb, object data, int indent) {
		if (data == null) {
			sb.Append("null");
		} else if (data.GetType() == typeof(double)) {
			sb.Append(((double)data).ToString(CultureInfo.InvariantCulture));
		} else if (data.GetType() == typeof(int)) {
			sb.Append((int)data);
		} else if (data.GetType() == typeof(float)) {
			sb.Append(((float)data).ToString(CultureInfo.InvariantCulture));
		} else if(data.GetType() == typeof(string)) {
			sb.Append("\"");
			sb.Append(((string)data).Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n"));
			sb.Append("\"");
		} else if(data.GetType() == typeof(bool)) {
			sb.Append(((bool)data).ToString().ToLower());
		} else if(data.GetType() == typeof(ArrayList)) {
			SerializeArray(ref sb, (ArrayList)data, indent);
		} else if(data.GetType() == typeof(Hashtable)) {
			Serialize(ref sb, (Hashtable)data, indent);
		} else {
			Debug.Log("Data Type: " + data.GetType() + " Value: " + data);
			// Error
			throw new ParseErrorExeption();
		}
		sb.Append(",\n");
	}

	
	// Parser MAIN
	static object Parse(byte[] data, ref int index) {
		byte nx = Next(data, ref index); 
		if(nx == '{') {// Object
			return ParseObject(data, ref index);
		} else if(nx == '\"') {// String
			return ParseString(data, ref index);
		} else if(nx == '[') {// Array
			return ParseArray(data, ref index);
		} else if(nx == '-' || ('0' <= nx && nx <= '9')) {	// Number
			return ParseNumber(data, ref index);
		} else if(nx == 't') {// true
			Consume(data, ref index, "true");
			return true;
		} else if(nx == 'f') {// false
			Consume(data, ref index, "false");
			return false;
		} else if(nx == 'n') {// null
			Consume(data, ref index, "null");
			return null;
		} else {
			throw new ParseErrorExeption(data, index);
		}
	}

	static Hashtable ParseObject(byte[] data, ref int index) {
		Hashtable ht = new Hashtable();
		Consume(data, ref index, "{");
		while(Next(data, ref index) != '}') {
			string key = ParseKey(data, ref index);
			Consume(data, ref index, ":");
			object value = Parse(data, ref index);
			ht.Add(key, value);
		}
		Consume(data, ref index, "}");
		return ht;
	}

	static ArrayList ParseArray(byte[] data, ref int index) {
		ArrayList al = new ArrayList();
		Consume(data, ref index, "[");
		while(Next(data, ref index) != ']') {
			object value = Parse(data, ref index);
			al.Add(value);
		}
		Consume(data, ref index, "]");
		return al;
	}

	static string ParseKey(byte[] data, ref int index) {
		List<byte> buf = new List<byte>();
		if(Next(data, ref index) == '\"') {
			return ParseString(data, ref index);
		} else {
			while(true) {
				byte c = data[index];
				if(c == ':') {
					break;
				} else if(c == '\\') {
					index++;
					buf.Add(ConvSpecialChar(data, ref index));
				} else {
					buf.Add(c);
				}
				index++;
			}
			// Trim Tail
			for(int s = buf.Count-1; 0 <= s; s--) {
				byte b = buf[s];
				if(b == ' ' || b == '\r' || b == '\n' || b == '\t') {
					buf.RemoveAt(s);
				} else {
					break;
				}
			}
			return new UTF8Encoding().GetString(buf.ToArray());
		}
	}
	
	static string ParseString(byte[] data, ref int index) {
		List<byte> buf = new List<byte>();
		Consume(data, ref index, "\"");
		while(true) {
			byte c = data[index++];
			if(c == '"') {
				break;
			} else if(c == '\\') {
				buf.Add(ConvSpecialChar(data, ref index));
				index++;
			} else {
				buf.Add(c);
			}
		}
		return new UTF8Encoding().GetString(buf.ToArray());
	}

	static byte ConvSpecialChar(byte[] data, ref int index) {
		byte c = data[index];
		if(c == '\"') return (byte)'\"';
		else if(c == '\\') return (byte)'\\';
		else if(c == '/') return (byte)'/';
		else if(c == 'b') return (byte)'\b';
		else if(c == 'f') return (byte)'\f';
		else if(c == 'n') return (byte)'\n';
		else if(c == 'r') return (byte)'\r';
		else if(c == 't') return (byte)'\t';
		throw new ParseErrorExeption(data, index);
	}
	
	static void ParseComment(byte[] data, ref int index) {
		while(true) {
			SkipWS(data, ref index);
			if(data[index] == '#') {
				Consume(data, ref index, "#");
				while(index < data.Length) {
					byte c = data[index];
					if(c == '\n' || c == '\r') {
						break;
					}
					index++;
				}
			} else {
				break;
			}
		}
	}
	
	static double ParseNumber(byte[] data, ref int index) {
		int len = index;
		for(; "0123456789+-.eE".IndexOf((char)data[len]) != -1; len++);
		byte[] tmp = new byte[len-index];
		Array.Copy(data, index, tmp, 0, tmp.Length);
		index = len;
		string buf = new UTF8Encoding().GetString(tmp);
		double num = 0;
		if(double.TryParse(buf, NumberStyles.Float, CultureInfo.InvariantCulture, out num) == false) {
			throw new ParseErrorExeption(data, index);
		}
		return num;
	}
	
	static byte Next(byte[] data, ref int index) {
		ParseComment(data, ref index);
		SkipWS(data, ref index);
		return data[index];
	}
	
	static void Consume(byte[] data, ref int index, string value) {
		SkipWS(data, ref index);
		for(int s=0; s < value.Length; s++) {
			if(data[index] != value[s]) {
				throw new ConsumeParseErrorExeption(data, index, value);
			}
			index++;
		}
	}

	static void SkipWS(byte[] data, ref int index) {
		while(index < data.Length) {
			byte c = data[index];
			if(c == ' ' || c == '\t' || c == '\n' || c == '\r' || c == ',') {
				index++;
			} else {
				break;
			}
		}
	}
}
