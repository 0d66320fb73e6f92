/*
 * Builds and writes a JSON tree. An object node keeps its children in a dictionary by key, an
 * array node keeps them in an ordered list, and any other token type has neither. Callers add
 * members with SetChild, which for object nodes returns the member already stored under that key,
 * so repeated calls can walk or extend a path. WriteJson writes the property name, the opening
 * token, each child's own WriteJson and the closing token recursively, and Log builds a dump with
 * one line per member and one arrow per depth level.
 */
using System.Collections.Generic;
using System.Linq;
using Prinonor.Common.Debugging;
using Newtonsoft.Json;

namespace MisaNor.Core.Models.Rest.TreeMember
{
	/// <summary>
	/// Hilfsknoten errichten, um Datentypen für Leafs aufzulösen. Im Konstruktor muss bei erster Hierarchieebene "root" angegeben werden, ansonsten Name des Datensatzes. Beispiel: Für Adressknotenelement "ADDRESS" (wird vorangestellt von "ROOT"), für Kundenknotenelement "CUSTOMER" usw.
	/// </summary>
	public class IdocJsonTreeNode : IIdocJsonTreeMember
	{
		private readonly IDictionary<string, IIdocJsonTreeMember> _tree = null;
		private readonly List<IIdocJsonTreeMember> _list = null;
		public string Key { get; private set; }
		public JsonToken TokenType { get; private set; }
		public bool IsItemInList { get; private set; }

		public IdocJsonTreeNode(string key, JsonToken tokenType, bool isItemInList = false)
		{
			Key = key;
			TokenType = tokenType;
			IsItemInList = isItemInList;
			// Only StartObject and StartArray get a collection; for any other token both stay
			// null, so SetChild and GetChild return null and WriteJson writes at most the property
			// name.
			switch (tokenType)
			{
				case JsonToken.StartObject:
					_tree = new Dictionary<string, IIdocJsonTreeMember>();
					break;
				case JsonToken.StartArray:
					_list = new List<IIdocJsonTreeMember>();
					break;
			}
		}

		public IIdocJsonTreeMember SetChild(IIdocJsonTreeMember member)
		{
			if (_tree != null && (TokenType == JsonToken.StartObject))
			{
				return SetTreeChild(member);
			}
			if (_list != null && TokenType == JsonToken.StartArray)
			{
				return SetListChild(member);
			}
			return null;
		}

		private IIdocJsonTreeMember SetTreeChild(IIdocJsonTreeMember member)
		{
			var key = member.Key;
			// The first member under a key wins; a later one with the same key is dropped and the
			// stored one is returned.
			if (!_tree.ContainsKey(key))
			{
				_tree[key] = member;
			}
			return _tree[key];
		}

		private IIdocJsonTreeMember SetListChild(IIdocJsonTreeMember member)
		{
			_list.Add(member);
			return member;
		}

		public IIdocJsonTreeMember GetChild(string key)
		{
			if (_tree != null && (TokenType == JsonToken.StartObject))
			{
				// The indexer throws KeyNotFoundException for an absent key, while the array
				// branch returns null.
				return _tree[key];
			}
			if (_list != null && TokenType == JsonToken.StartArray)
			{
				return _list.FirstOrDefault(item => item.Key == key);
			}
			return null;
		}

		public void WriteJson(JsonWriter writer)
		{
			if (!IsItemInList && !string.IsNullOrWhiteSpace(Key))
				writer.WritePropertyName(Key);
			if (TokenType == JsonToken.StartObject)
			{
				WriteTree(writer);
			}
			else if (TokenType == JsonToken.StartArray)
			{
				WriteList(writer);

			}
		}

		private void WriteTree(JsonWriter writer)
		{
			// A blank key writes no braces, so the children go straight into the object the writer
			// is already in.
			if (!string.IsNullOrWhiteSpace(Key))
				writer.WriteStartObject();
			foreach (var key in _tree.Keys)
			{
				_tree[key].WriteJson(writer);
			}
			if (!string.IsNullOrWhiteSpace(Key))
				writer.WriteEndObject();
		}

		private void WriteList(JsonWriter writer)
		{
			if (!string.IsNullOrWhiteSpace(Key))
				writer.WriteStartArray();
			foreach (var member in _list)
			{
				member.WriteJson(writer);
			}
			if (!string.IsNullOrWhiteSpace(Key))
				writer.WriteEndArray();
		}

		public string Log(int level)
		{
			var result = string.Empty;
			for (var i = 0; i < level; i++)
			{
				result += "->";
			}
			result += this.ToString();
			if (_tree != null)
				foreach (var key in _tree.Keys)
				{
					result += $"\n{_tree[key].Log(level + 1)}";
				}

			if (_list != null)
				foreach (var member in _list)
				{
					result += $"\n{member.Log(level + 1)}";
				}
			return result;
		}

		public void Log(Severity severity = Severity.Debug)
		{
			Logger.Log(Log(0), severity);
		}

		public override string ToString()
		{
			return $"NODE[{Key}]";
		}
	}
}
