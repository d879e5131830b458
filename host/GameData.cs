/*
 * Reads JSON text from files under the engine's Resources path into the public fields of game
 * objects, then fills every field that is still null, the way Unity's deserializer leaves no
 * serialized field null. Newtonsoft does the reading with one shared settings object, whose
 * converter turns references to engine objects into new prefabs, loaded resources or already-read
 * entries. Table builds all data tables on its first call in a fixed order. Every indexed entry
 * the converter creates is kept in one shared list, so JSON can name an earlier entry by its
 * integer id; that makes the reading order matter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Host
{
	// Reads what the Unity editor would have serialized into scenes and prefabs (GUI layouts, data
	// tables) from JSON under Resources, as Unity's deserializer fills public fields.
	public static class GameData
	{
		/// <summary>
		/// Each IIndexedInfo component the converter creates, in creation order; integer references
		/// search this list and nothing here ever clears it.
		/// </summary>
		static readonly List<IIndexedInfo> infos = new List<IIndexedInfo>();
		static readonly Dictionary<Type, MonoBehaviour> tables = new Dictionary<Type, MonoBehaviour>();

		/// <summary>
		/// Replace makes JSON arrays and lists take the place of existing values instead of adding
		/// to them; Auto reads "$type" names, which the binder resolves.
		/// </summary>
		static readonly JsonSerializerSettings settings = new JsonSerializerSettings
		{
			Converters = { new UnityObjectConverter() },
			ObjectCreationHandling = ObjectCreationHandling.Replace,
			TypeNameHandling = TypeNameHandling.Auto,
			SerializationBinder = new GameTypeBinder(),
		};

		public static string Read(string resourceFile)
		{
			string path = Path.Combine(EngineHost.ResourcesPath, resourceFile);
			// A missing file gives null, which Populate reads as no data.
			return File.Exists(path) ? File.ReadAllText(path) : null;
		}

		// Fills target's public fields from Resources/<resourceFile>; then the defaults Unity gives.
		public static void Populate(string resourceFile, object target)
		{
			string json = Read(resourceFile);
			if (json != null)
			{
				JsonConvert.PopulateObject(json, target, settings);
			}
			// Runs even without a file, so the target still gets its empty defaults.
			UnityDefaults(target, 0);
		}

		// A data table prefab (Data/<Type>.json), read once per program like an asset.
		public static T Table<T>() where T : MonoBehaviour
		{
			// Any first call builds all seven tables; a T outside the list throws
			// KeyNotFoundException from the dictionary.
			if (tables.Count == 0)
			{
				// Later tables refer to the entries of earlier ones by id.
				foreach (Type type in new[] { typeof(CharInfoRes), typeof(SupporterInfoRes), typeof(InvItemInfoRes), typeof(StageInfoRes),
					typeof(CharCompositionInfoRes), typeof(ItemCompoundInfoRes), typeof(SlotItemCompoundInfoRes) })
				{
					MonoBehaviour table = (MonoBehaviour)EngineHost.NewPrefab(type.Name).AddComponent(type);
					tables[type] = table;
					Populate("Data/" + type.Name + ".json", table);
				}
			}
			return (T)tables[typeof(T)];
		}

		// Serialized fields are never null in Unity: arrays and lists are empty, strings "", plain
		// [Serializable] classes constructed.
		public static void UnityDefaults(object target, int depth)
		{
			// The depth cap ends recursion on self-typed fields: a class holding a field of its
			// own type gets a chain whose object at depth 7 is built but left unfilled.
			if (target == null || depth > 6)
			{
				return;
			}
			foreach (FieldInfo field in target.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				// Skips readonly and [NonSerialized] fields and those declared by UnityEngine's
				// own types, such as inherited Component fields.
				if (field.IsInitOnly || field.IsNotSerialized || field.DeclaringType.Assembly == typeof(Object).Assembly)
				{
					continue;
				}
				Type type = field.FieldType;
				object value = field.GetValue(target);
				if (type == typeof(string))
				{
					if (value == null) field.SetValue(target, "");
				}
				else if (type.IsArray && type.GetArrayRank() == 1)
				{
					// Only one-dimensional arrays get filled; elements are visited only when the
					// element type is a plain class.
					if (value == null) field.SetValue(target, value = Array.CreateInstance(type.GetElementType(), 0));
					if (Plain(type.GetElementType()))
					{
						foreach (object item in (Array)value) UnityDefaults(item, depth + 1);
					}
				}
				else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
				{
					if (value == null) field.SetValue(target, value = Activator.CreateInstance(type));
					if (Plain(type.GetGenericArguments()[0]))
					{
						foreach (object item in (IList)value) UnityDefaults(item, depth + 1);
					}
				}
				else if (Plain(type))
				{
					// Without a parameterless constructor the field stays null and the recursive
					// call returns at once.
					if (value == null && type.GetConstructor(Type.EmptyTypes) != null) field.SetValue(target, value = Activator.CreateInstance(type));
					UnityDefaults(value, depth + 1);
				}
			}
		}

		static bool Plain(Type type)
		{
			// A serializable reference type that is neither an engine object nor from the core
			// library, so string and List<> do not count.
			return type.IsClass && type.IsSerializable && !typeof(Object).IsAssignableFrom(type) && type.Assembly != typeof(string).Assembly;
		}

		class GameTypeBinder : ISerializationBinder
		{
			public Type BindToType(string assemblyName, string typeName)
			{
				// Looks up the name in the game's assembly first, then as a UnityEngine type; null
				// when neither has it.
				return typeof(GUIMain).Assembly.GetType(typeName) ?? typeof(Object).Assembly.GetType("UnityEngine." + typeName);
			}

			public void BindToName(Type serializedType, out string assemblyName, out string typeName)
			{
				assemblyName = null;
				// Writes the bare type name without an assembly, which BindToType reads back.
				typeName = serializedType.Name;
			}
		}

		// References to engine objects: components made as prefabs (or found by info id), art as
		// blank placeholders, ScriptableObjects made and filled.
		class UnityObjectConverter : JsonConverter
		{
			public override bool CanConvert(Type objectType)
			{
				return typeof(Object).IsAssignableFrom(objectType);
			}

			public override bool CanWrite
			{
				get { return false; }
			}

			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
			{
				throw new NotSupportedException();
			}

			public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
			{
				// Loads the whole token so the code can branch on its shape.
				JToken token = JToken.Load(reader);
				if (token.Type == JTokenType.Null)
				{
					return null;
				}
				if (typeof(Component).IsAssignableFrom(objectType))
				{
					// An integer names an entry already read, matched by both id and requested
					// type.
					if (token.Type == JTokenType.Integer)
					{
						int id = (int)token;
						IIndexedInfo found = infos.Find(i => i.InfoId == id && objectType.IsInstanceOfType(i));
						if (found == null)
						{
							throw new JsonSerializationException("no " + objectType.Name + " " + id);
						}
						return found;
					}
					// A string makes a new prefab of that name holding the component.
					if (token.Type == JTokenType.String)
					{
						return EngineHost.NewPrefab((string)token).AddComponent(objectType);
					}
					JObject obj = (JObject)token;
					Type type = objectType;
					// "$type" picks a subclass by full name in the game's assembly; removing it
					// keeps Populate from reading it as a field.
					if (obj["$type"] != null)
					{
						type = typeof(GUIMain).Assembly.GetType((string)obj["$type"]);
						obj.Remove("$type");
					}
					Component component = EngineHost.NewPrefab(type.Name).AddComponent(type);
					serializer.Populate(obj.CreateReader(), component);
					UnityDefaults(component, 1);
					IIndexedInfo info = component as IIndexedInfo;
					if (info != null)
					{
						// Registered only after its own fields are read, so later tokens can refer
						// to it but its own JSON cannot.
						infos.Add(info);
					}
					return component;
				}
				if (typeof(ScriptableObject).IsAssignableFrom(objectType) && token.Type == JTokenType.Object)
				{
					// The true argument allows a nonpublic constructor.
					object data = Activator.CreateInstance(objectType, true);
					serializer.Populate(token.CreateReader(), data);
					return data;
				}
				if (token.Type == JTokenType.String)
				{
					string name = (string)token;
					if (objectType == typeof(GameObject))
					{
						return EngineHost.NewPrefab(name);
					}
					return Resources.Load(name, objectType);
				}
				// Numbers or arrays for non-component engine types give null.
				return null;
			}
		}
	}
}
