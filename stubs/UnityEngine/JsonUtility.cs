// Stand-in for UnityEngine.JsonUtility (later Unity; how the host fills inspector fields from data/, as Unity's loader does).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	public static class JsonUtility
	{
		/// Fills target's public and [SerializeField] fields named in json; fields holding scene objects are left alone.
		public static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			JsonSerializer serializer = new JsonSerializer();
			serializer.ContractResolver = new FieldResolver();
			serializer.ObjectCreationHandling = ObjectCreationHandling.Replace;
			serializer.ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor;
			serializer.MissingMemberHandling = MissingMemberHandling.Ignore;
			// Json.NET reads "$type" names here to choose a subclass, but Unity's JsonUtility does
			// not and fills each field with its declared type.
			serializer.TypeNameHandling = TypeNameHandling.Auto;
			using (StringReader reader = new StringReader(json))
				serializer.Populate(reader, objectToOverwrite);
		}

		class FieldResolver : DefaultContractResolver
		{
			protected override List<MemberInfo> GetSerializableMembers(Type objectType)
			{
				if (objectType.IsValueType && objectType.Assembly == typeof(Object).Assembly)
					return base.GetSerializableMembers(objectType);
				List<MemberInfo> members = new List<MemberInfo>();
				for (Type t = objectType; t != null && t != typeof(object); t = t.BaseType)
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly && !IsSceneReference(f.FieldType))
							members.Add(f);
				return members;
			}

			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				JsonProperty property = base.CreateProperty(member, memberSerialization);
				if (member is FieldInfo)
				{
					property.Readable = true;
					property.Writable = true;
				}
				return property;
			}

			static bool IsSceneReference(Type type)
			{
				if (type.IsArray)
					return IsSceneReference(type.GetElementType());
				if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
					return IsSceneReference(type.GetGenericArguments()[0]);
				return typeof(Object).IsAssignableFrom(type) && !typeof(ScriptableObject).IsAssignableFrom(type);
			}
		}
	}
}
