/*
 * Converts objects to and from a nested IDOC-style JSON shape for Newtonsoft.Json, driven by
 * attributes on each public property. Writing reflects over the value and builds a tree of
 * IIdocJsonTreeMember nodes and leaves under one root, placing each property by its attribute path
 * or under its embedded parent, and then writes that tree. Reading loads the whole input as a
 * JObject, creates the target type and fills each attributed property by searching the JSON for
 * the path's last two names, converting strings to dates, times, decimals and doubles. Both
 * directions keep state in instance fields that each WriteJson or ReadJson call overwrites.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using MisaNor.Core.Annotations;
using MisaNor.Core.Models.Rest.TreeMember;
using Prinonor.Common.Debugging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;

namespace MisaNor.Core.Converter
{
    /// <summary>
    /// The instance fields are overwritten at the start of every WriteJson or ReadJson call and
    /// read by all helpers, so one instance should not handle two conversions at the same time.
    /// </summary>
    public class IdocJsonConverter : JsonConverter
    {
        /// <summary>
        /// Default time pattern for reading TimeSpan values; TryConvertTimeSpan lowercases it and
        /// escapes its colons. Changing these statics affects every converter instance.
        /// </summary>
        public static string TimeFormat = "hh:mm:ss";
        /// <summary>
        /// Default date pattern for reading; its '-' and '.' are also stripped to form the compact
        /// fallback pattern.
        /// </summary>
        public static string DateFormat = "yyyy-MM-dd";
        public static string SendTimeFormat = "HHmmss";
        /// <summary>
        /// Given to the JsonWriter as its DateFormatString when writing.
        /// </summary>
        public static string SendDateFormat = "yyyyMMdd";

        /// <summary>
        /// Root of the output tree, replaced on each WriteJson call; its Key also decides whether a
        /// path's first segment is skipped.
        /// </summary>
        private IIdocJsonTreeMember _root = null;
        /// <summary>
        /// Top-level type of the current call; attributes whose ForType equals it match at any
        /// depth, and IdocIgnoreProperty checks against it.
        /// </summary>
        private Type _masterObjType = null;
        /// <summary>
        /// Copied from the first IdocSendRoot attribute and applied to every leaf.
        /// </summary>
        private bool _nullStringIsEmpty = false;
        private bool _stringToUppercase = false;

        /// <summary>
        /// Requires a non-null value, since its type is read at once. Only properties carrying an
        /// IdocProperty attribute and not ignored for the top-level type go into the tree.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            _masterObjType = value.GetType();
            writer.DateFormatString = SendDateFormat;

            PropertyInfo[] props = value.GetType().GetProperties();
            List<IdocSendRootAttribute> rootAttr = _masterObjType
                .GetCustomAttributes(typeof(IdocSendRootAttribute), true)
                .OfType<IdocSendRootAttribute>().ToList();
            // Fallback root name; BuildTreeByPath always skips the first path segment while the
            // root keeps this name.
            string rootKey = "IDOC";

            if (rootAttr != null && rootAttr.Any())
            {
                // When several root attributes exist, only the first one returned by reflection is
                // used.
                rootKey = rootAttr.FirstOrDefault().Root;
                _nullStringIsEmpty = rootAttr.FirstOrDefault().NullStringIsEmpty;
                _stringToUppercase = rootAttr.FirstOrDefault().StringToUppercase;
            }

            // The root must exist before BuildTree runs, because leaves and path nodes hang from
            // it and BuildSimpleTree reads its Key.
            _root = new IdocJsonTreeNode(rootKey, JsonToken.StartObject);

            foreach (PropertyInfo prop in props)
            {
                List<IdocPropertyAttribute> idocProperties = prop.GetCustomAttributes<IdocPropertyAttribute>().ToList();

                if (idocProperties == null || !idocProperties.Any())
                {
                    continue;
                }

                IdocIgnorePropertyAttribute ignoreAttr = prop.GetCustomAttribute<IdocIgnorePropertyAttribute>();
                if (ignoreAttr != null && ignoreAttr.Ignore(_masterObjType))
                {
                    continue;
                }

                // The top-level type is passed as parentType, so GetWithGenericType will
                // instantiate it; it needs a public parameterless constructor.
                BuildTree(idocProperties, prop, value, value.GetType());
            }

            // The tree writes its own content between one outer pair of braces.
            _root.Log();
            writer.WriteStartObject();
            _root.WriteJson(writer);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Walks the properties of a nested object. The runtime type of obj is used when obj is
        /// set, otherwise the declared type, so subclass properties are included.
        /// </summary>
        private void BuildTree(object obj, Type type, Type parentType, IIdocJsonTreeMember parentNode, bool stringToUppercase = false)
        {
            PropertyInfo[] props = type.GetProperties();

            if (obj != null)
            {
                props = obj.GetType().GetProperties();
            }

            foreach (PropertyInfo prop in props)
            {
                List<IdocPropertyAttribute> idocProperties = prop.GetCustomAttributes<IdocPropertyAttribute>().ToList();

                if (idocProperties == null || !idocProperties.Any())
                {
                    continue;
                }

                IdocIgnorePropertyAttribute ignoreAttr = prop.GetCustomAttribute<IdocIgnorePropertyAttribute>();
                if (ignoreAttr != null && ignoreAttr.Ignore(_masterObjType))
                {
                    continue;
                }

                // The uppercase flag is read from the declared type and OR-ed with the inherited
                // one, so once set it stays on for all descendants.
                StringToUppercaseAttribute upcaseStringAttr = type.GetTypeInfo().GetCustomAttribute<StringToUppercaseAttribute>();
                BuildTree(idocProperties, prop, obj, parentType, parentNode, stringToUppercase || (upcaseStringAttr != null && upcaseStringAttr.Upcase));
            }
        }

        /// <summary>
        /// Chooses the attribute for this context: the first whose ForType equals parentType, its
        /// element type or the top-level type, else the first without ForType. With no match the
        /// property is skipped.
        /// </summary>
        private void BuildTree(List<IdocPropertyAttribute> idocProperties, PropertyInfo propertyInfo, object obj, Type parentType = null, IIdocJsonTreeMember parentNode = null, bool stringToUppercase = false)
        {
            // For a list parent such as List<Item>, this yields Item, so attributes keyed to the
            // element type match for list entries.
            Type type = GetWithGenericType(parentType);

            var propertyAttribute = idocProperties
                .FirstOrDefault(item => item.ForType == parentType || item.ForType == type ||
                                        item.ForType == _masterObjType);

            if (propertyAttribute == null)
            {
                // Falls da gar nichts reinkommt, dann könnte es eine liste sein
                propertyAttribute = idocProperties.FirstOrDefault(item => item.ForType == null);
            }

            var idocProperty = propertyAttribute;
            if (idocProperty == null)
            {
                return;
            }

            if (idocProperty.Embeded)
            {
                BuildEmbededTree(idocProperty, propertyInfo, obj, parentType, parentNode, stringToUppercase);
            }
            else
            {
                BuildSimpleTree(idocProperty, propertyInfo, obj, parentType, parentNode, stringToUppercase);
            }
        }

        /// <summary>
        /// Creates an instance only to test whether the type is a sequence of reference types; the
        /// type needs a public parameterless constructor.
        /// </summary>
        private Type GetWithGenericType(Type type)
        {
            var instance = Activator.CreateInstance(type);

            if (instance is IEnumerable<object> && type.GetTypeInfo().GenericTypeArguments != null)
            {
                return type.GetTypeInfo().GenericTypeArguments[0];
            }

            return type;
        }

        /// <summary>
        /// Handles a property whose value is a nested object or a list of objects, adding
        /// intermediate nodes and recursing into its members.
        /// </summary>
        private void BuildEmbededTree(IdocPropertyAttribute idocProperty, PropertyInfo propertyInfo, object obj, Type parentType, IIdocJsonTreeMember parentNode = null, bool stringToUppercase = false)
        {
            object propertyValue = propertyInfo.GetValue(obj);
            Type pType = propertyInfo.PropertyType;
            // The list is taken from the original value, before the null replacement below, so a
            // null collection property goes to the object branch with a fresh empty instance.
            IEnumerable<object> list = propertyValue as IEnumerable<object>;
            //Muss auf jedenfall vorhanden sein
            IIdocJsonTreeMember rootNode = parentNode ?? BuildTreeByPath(idocProperty);

            if (propertyValue == null)
            {
                // With IdocIgnoreNull on the property, a null nested value adds nothing to the
                // tree.
                var ignoreNullPropAttr = propertyInfo.GetCustomAttribute<IdocIgnoreNullAttribute>();
                if (ignoreNullPropAttr != null)
                {
                    return;
                }

                // Otherwise a default instance is built so its members still appear, which
                // requires a parameterless constructor.
                propertyValue = Activator.CreateInstance(propertyInfo.PropertyType);
            }

            if (list != null)
            {
                if (idocProperty.ForceBuildTreePath && idocProperty.Paths.Length > 1)
                {
                    rootNode = BuildTreeByPath(idocProperty, parentNode);
                }

                // Lists become an array node named after the property; each element is an object
                // node keyed by its index, "0", "1" and so on.
                rootNode = rootNode.SetChild(new IdocJsonTreeNode(idocProperty.PropertyName, JsonToken.StartArray));

                Type embType = propertyValue.GetType().GetTypeInfo().GenericTypeArguments[0];

                int counter = 0;

                foreach (object item in list)
                {
                    IIdocJsonTreeMember node =
                        rootNode.SetChild(new IdocJsonTreeNode(counter.ToString(), JsonToken.StartObject, true));
                    counter++;
                    // The property type is passed as parentType, so inside BuildTree the element
                    // type becomes eligible for ForType matching.
                    BuildTree(item, embType, pType, node, stringToUppercase);
                }
            }
            else
            {
                // With a blank path, the nested object's members are added straight into rootNode
                // instead of under a node of their own.
                if (!string.IsNullOrWhiteSpace(idocProperty.Path))
                {
                    if (idocProperty.Paths.Length > 1)
                    {
                        rootNode = BuildTreeByPath(idocProperty, parentNode);
                    }

                    rootNode = rootNode.SetChild(new IdocJsonTreeNode(idocProperty.PropertyName, JsonToken.StartObject));
                }
                BuildTree(propertyValue, pType, parentType, rootNode, stringToUppercase);
            }
        }

        /// <summary>
        /// Adds one value as a leaf, after null filtering and value mapping, carrying formats, case
        /// rules and the length limit from the attributes.
        /// </summary>
        private void BuildSimpleTree(IdocPropertyAttribute idocProperty, PropertyInfo propertyInfo, object obj, Type parentType, IIdocJsonTreeMember parentNode = null, bool stringToUppercase = false)
        {
            object value = propertyInfo.GetValue(obj);

            IdocIgnoreNullAttribute ignoreNullAttr = propertyInfo.GetCustomAttribute<IdocIgnoreNullAttribute>();

            // IgnoreValue decides which values count as empty; matching values produce no leaf at
            // all.
            if (ignoreNullAttr != null && ignoreNullAttr.IgnoreValue(value))
            {
                Logger.Log($"[{idocProperty.Path}]: {nameof(IdocIgnoreNullAttribute)} gesetzt. Wird nicht weiter verarbeitet");
                return;
            }

            IEnumerable<IdocConverterAttribute> converterAttrs = propertyInfo.GetCustomAttributes<IdocConverterAttribute>();
            // A converter attribute whose Value is null matches any value, so which one wins
            // depends on the order reflection returns them.
            converterAttrs = converterAttrs.Where(item => item.Value == null || item.Value.Equals(value));
            IdocConverterAttribute converterAttr = converterAttrs.FirstOrDefault();

            if (converterAttr != null)
            {
                // Example: a converter with Value true and IdocValue "X" writes "X" in place of
                // true.
                value = converterAttr.IdocValue;
            }

            var maxLengthAttr = propertyInfo.GetCustomAttribute<MaxLengthAttribute>();
            var leaf = new IdocJsonTreeLeaf(idocProperty.PropertyName, value)
            {
                DateFormat = idocProperty.DateFormat,
                TimeFormat = idocProperty.TimeFormat,
                NullStringIsEmpty = _nullStringIsEmpty,
                StringToUppercase = _stringToUppercase || stringToUppercase,
                MaxLength = maxLengthAttr?.Value ?? -1
            };

            // An absolute path places the leaf by its path segments under parentNode or the root;
            // otherwise the leaf goes directly under parentNode or the root.
            if (idocProperty.PathIsAbsolute(_root.Key))
            {
                IIdocJsonTreeMember rootNode = BuildTreeByPath(idocProperty, parentNode);
                rootNode.SetChild(leaf);
            }
            else
            {
                IIdocJsonTreeMember node = parentNode;
                if (parentNode == null)
                {
                    if (_root == null)
                        throw new Exception("WO SOLL ICH DAS DENN ANHÄNGEN!?!?!?!!?");
                    node = _root;
                }

                node.SetChild(leaf);
            }
        }

        /// <summary>
        /// Creates the object nodes for every path segment except the last and returns the deepest
        /// one; callers attach the last part themselves.
        /// </summary>
        private IIdocJsonTreeMember BuildTreeByPath(IdocPropertyAttribute idocProperty, IIdocJsonTreeMember parentTreeMember = null)
        {
            string[] idocPaths = idocProperty.Paths;

            IIdocJsonTreeMember node = parentTreeMember ?? _root;

            // Example: root "IDOC" with segments [E1HEAD, FIELD] starts at 1 and creates nothing;
            // root "ORDERS" with [E1HEAD, FIELD] starts at 0 and creates E1HEAD; root "ORDERS"
            // with [ORDERS, E1HEAD, FIELD] starts at 1 and also creates E1HEAD.
            int start = 1;
            if (_root.Key != "IDOC" && idocPaths[0] != _root.Key)
            {
                start = 0;
            }

            for (int i = start; i < idocPaths.Length - 1; i++)
            {
                string path = idocPaths[i];

                node = node.SetChild(new IdocJsonTreeNode(path, JsonToken.StartObject));
            }

            return node;
        }

        #region Deserialisieren

        /// <summary>
        /// Builds the target object from the whole input object; nested properties are resolved by
        /// name searches, not by JSON position.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            try
            {
                _masterObjType = objectType;
                // Dates must stay raw strings here so TryConvertDateTime and TryConvertTimeSpan
                // can apply their own formats.
                reader.DateParseHandling = DateParseHandling.None;
                JObject parsedJObject = JObject.Load(reader);
                return HandleJson(parsedJObject, objectType);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Creates the type with its parameterless constructor and fills each attributed property;
        /// parentType is null at the top level, so attributes without ForType match there first.
        /// </summary>
        private object HandleJson(JObject parsedJObject, Type type, Type parentType = null)
        {
            object result = Activator.CreateInstance(type);
            PropertyInfo[] props = type.GetProperties();

            foreach (PropertyInfo prop in props)
            {
                List<IdocPropertyAttribute> allIdocProperties = prop.GetCustomAttributes<IdocPropertyAttribute>()
                    .ToList();

                if (allIdocProperties != null && allIdocProperties.Any())
                {
                    IdocPropertyAttribute idocProperty =
                        allIdocProperties.FirstOrDefault(item => item.ForType == parentType);
                    if (idocProperty == null)
                    {
                        idocProperty = allIdocProperties.FirstOrDefault(item => item.ForType == null);
                    }

                    if (idocProperty == null)
                    {
                        continue;
                    }

                    // This runs even after a ForType match was found, so two or more attributes
                    // without ForType on one property always throw.
                    if (allIdocProperties.Count(item => item.ForType == null) > 1)
                    {
                        throw new Exception(
                            "Es wurden mehrere Properties angegeben, aber keine erfüllt die Bedingung. Wenn mehere Properties, dann muss ForType an jeder definiert sein");
                    }

                    if (idocProperty.ForType != null && idocProperty.ForType != parentType)
                    {
                        throw new Exception(
                            "Das Attribut wurde falsch definiert. Wenn nur ein Attribut vorliegt, dann sollte forType nicht angegeben werden.");
                    }

                    // GetIgnore properties are left at their constructor value.
                    if (idocProperty.GetIgnore)
                    {
                        Logger.Log($"Property {idocProperty.Path} hat GetIgnore == true. Wird ignoriert");
                        continue;
                    }

                    if (idocProperty.Embeded)
                    {
                        // The declaring type is passed down as parentType unless the attribute
                        // names one, so nested attributes can select by ForType.
                        Type prType = idocProperty.ForType ?? type;
                        result = HandleEmbededProperty(result, parsedJObject, prop, prType, idocProperty);
                    }
                    else if (!string.IsNullOrWhiteSpace(idocProperty.Path))
                    {
                        result = HandlePathProperty(result, idocProperty, parsedJObject, prop);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Fills one nested property, reusing an existing value from the constructor if there is
        /// one. Lists go through the path search; single objects are read from the same whole JSON
        /// object, not from a sub-object.
        /// </summary>
        private object HandleEmbededProperty(object result, JObject parsedJObject, PropertyInfo propertyInfo, Type parentType, IdocPropertyAttribute idocProperty)
        {
            object instance = propertyInfo.GetValue(result) ?? Activator.CreateInstance(propertyInfo.PropertyType);

            if (instance == null)
                return result;

            Type embType = propertyInfo.PropertyType;
            IEnumerable<object> list = instance as IEnumerable<object>;
            object handleResult = null;
            if (list != null && instance.GetType().GetTypeInfo().GenericTypeArguments != null)
            {
                Type itemType = instance.GetType().GetTypeInfo().GenericTypeArguments[0];
                handleResult = HandleList(parsedJObject, propertyInfo, itemType, embType, idocProperty);
            }
            else
            {
                handleResult = HandleJson(parsedJObject, embType, parentType);
            }

            // A null result leaves the property as it was.
            if (handleResult == null)
                return result;

            propertyInfo.SetValue(result, handleResult);

            return result;
        }

        /// <summary>
        /// Reads a list property through the path search with a null target, so the returned value
        /// is the list itself.
        /// </summary>
        private object HandleList(JObject parsedJObject, PropertyInfo propertyInfo, Type itemType, Type listType, IdocPropertyAttribute idocPropertyAttr)
        {
            if (idocPropertyAttr == null) return null;
            return HandlePathProperty(null, idocPropertyAttr,
                parsedJObject, propertyInfo, itemType, listType);
        }

        /// <summary>
        /// Uses only the last two path segments: the first property named like the second-to-last
        /// one anywhere in the document, then the first property named like the last one inside it.
        /// Example: "A.B.C" finds the first B, then the first C within it.
        /// </summary>
        private object HandlePathProperty(object result, IdocPropertyAttribute idocProperty, JObject parsedJObject, PropertyInfo propertyInfo, Type itemType = null, Type listType = null)
        {
            string[] atrs = idocProperty.Path.Split('.');

            if (atrs.Length == 0) return result;

            string valueName = atrs[atrs.Length - 1];
            // With one segment, both searches use the same name and the second returns the first
            // hit unchanged.
            string nodeName = atrs.Length == 1 ? valueName : atrs[atrs.Length - 2];
            JProperty parsedProeprty = FindRecursivly(parsedJObject, nodeName);
            // Hier wird der eingetlich gesuchte wert gesucht 
            JProperty p = FindRecursivly(parsedProeprty, valueName);

            if (p == null)
            {
                try
                {
                    // Fallback: the whole dotted path is looked up as one literal top-level key;
                    // errors are only logged.
                    string stringValue = parsedJObject.Value<string>(idocProperty.Path);
                    if (stringValue != null)
                    {
                        return this.SetValue<string>(idocProperty, propertyInfo, stringValue, result);
                    }
                }
                catch (Exception e)
                {
                    Logger.Log(e.Message, Severity.Error);
                    Logger.Log(e.StackTrace, Severity.Error);
                }
                return result;
            }

            // The first child of a JProperty is its value.
            JToken t = p.First();

            if (t.Type == JTokenType.Array)
            {
                JArray array = t.Value<JArray>();

                return HandleListType(array, itemType, listType);
            }
            else if (t.Type == JTokenType.Object)
            {
                JObject obj = t.Value<JObject>();

                if (listType != null)
                {
                    // A single object where a list is expected becomes a one-element list.
                    return HandleListType(obj, itemType, listType);
                }

                // Reads a field named like the last segment from the found object as a string.
                var prop = obj.Value<string>(valueName);
                return this.SetValue<string>(idocProperty, propertyInfo, prop, result);
            }
            else
            {
                return this.SetValue<string>(idocProperty, propertyInfo, t.Value<string>(), result);
            }
        
        }

        /// <summary>
        /// Builds one element from a JSON object and appends it; if converting it to itemType
        /// throws, the built instance is added unchanged after logging.
        /// </summary>
        private IList HandleInstance(IList result, JObject obj, Type itemType)
        {
            object listInstance = HandleJson(obj, itemType);
            if (listInstance != null)
            {
                try
                {
                    object item = Convert.ChangeType(listInstance, itemType);
                    result.Add(item);
                }
                catch (Exception e)
                {
                    Logger.Log(e.Message);
                    result.Add(listInstance);
                }
            }

            return result;
        }

        /// <summary>
        /// Falls back to List&lt;object&gt; with object elements; a listType that does not
        /// implement IList gives null with a warning.
        /// </summary>
        private object HandleListType(JObject obj, Type itemType = null, Type listType = null)
        {
            itemType = itemType ?? typeof(object);
            listType = listType ?? typeof(List<object>);
            IList result = Activator.CreateInstance(listType) as IList;

            if (result == null)
            {
                Logger.Log("result == null", Severity.Warning);
                return null;
            }

            return HandleInstance(result, obj, itemType);
            
        }

        /// <summary>
        /// Every array element must be a JSON object, because the loop casts each one to JObject.
        /// </summary>
        private object HandleListType(JArray array, Type itemType = null, Type listType = null)
        {
            itemType = itemType ?? typeof(object);
            listType = listType ?? typeof(List<object>);
            IList result = Activator.CreateInstance(listType) as IList;

            if (result == null)
            {
                Logger.Log("result == null", Severity.Warning);
                return null;
            }

            foreach (JObject obj in array)
            {
                result = HandleInstance(result, obj, itemType);
            }

            return result;
        }

        /// <summary>
        /// Checks the object's own keys first, then searches depth-first through each property
        /// value, so a direct key beats any deeper match.
        /// </summary>
        private JProperty FindRecursivly(JObject obj, string attr)
        {
            if (obj == null || obj.Count == 0)
                return null;
            try
            {
                // Exceptions from the lookup are swallowed so the deeper search still runs.
                object val = obj.Value<object>(attr);
                //Falls da was valides vorliegt, dann gibt dieser Wert zurück
                if (val != null)
                    return new JProperty(attr, val);
            }
            catch (Exception)
            {
            }

            foreach (var key in obj)
            {
                JProperty p = FindRecursivly(key.Value, attr);
                if (p != null)
                    return p;
            }

            return null;
        }

        /// <summary>
        /// Properties yield their value as a child and arrays their elements, so names inside
        /// arrays are found too.
        /// </summary>
        private JProperty FindRecursivly(JToken value, string attr)
        {

            JProperty property = value as JProperty;
            // Matches on the property name only, so a short name such as KATR1 does not match a
            // longer key such as KATR10. The search is depth-first and returns the first hit.
            if (property != null && property.Name == attr)
                return property;

            if (value == null)
                return null;

            IJEnumerable<JToken> entries = value.Children();
            foreach (JToken entry in entries)
            {
                JProperty p = FindRecursivly(entry, attr);
                if (p != null)
                    return p;
            }

            return null;
        }

        /// <summary>
        /// Tries a direct key on the token first, then the recursive search; a found property whose
        /// value is an object or array gives null.
        /// </summary>
        private JValue FindPropertyValue(JToken token, string propertyName)
        {

            JValue value = token.Value<JValue>(propertyName);
            if (value != null)
                return value;

            JProperty property = FindRecursivly(token, propertyName);
            return property?.Value as JValue;
        }

        /// <summary>
        /// Sets a property from a string read from JSON; a null value or a read-only property
        /// leaves the target unchanged.
        /// </summary>
        private object SetValue<T>(IdocPropertyAttribute idocProperty, PropertyInfo propertyInfo, T value, object result)
        {
            if (value == null || !propertyInfo.CanWrite) return result;

            //Für die idoc converter
            List<IdocConverterAttribute> converterAttributes = propertyInfo.GetCustomAttributes<IdocConverterAttribute>()
                .ToList();

            // Converter attributes map in reverse here: an exact IdocValue match wins, then one
            // with a null IdocValue as a catch-all. Example: (true, "X") and (false, null) turn
            // "X" into true and any other string into false.
            IdocConverterAttribute converterAttribute = converterAttributes.FirstOrDefault(i => i.IdocValue == (value as string));
            if (converterAttribute == null)
            {
                converterAttribute =
                    converterAttributes.FirstOrDefault(i => i.IdocValue == null);
            }

            if (converterAttribute != null)
            {
                propertyInfo.SetValue(result, converterAttribute.Value);
                return result;
            }

            //Wenn es einen Attribut talsächlich gibt, dann soll dieser nur von den Attribute transformiert werden
            if (converterAttributes.Any())
            {
                return result;
            }

            // Nullable<T> properties are converted as T.
            Type propertyValueType = Nullable.GetUnderlyingType(propertyInfo.PropertyType) ?? propertyInfo.PropertyType;

            try
            {
                // Each TryConvert returns null for types it does not handle, so the chain falls
                // through to a general conversion using English number formats.
                object newVal = this.TryConvertDateTime(idocProperty, propertyValueType, value) ??
                                this.TryConvertTimeSpan(idocProperty, propertyValueType, value) ??
                                this.TryConvertDecimal(propertyValueType, value) ??
                                this.TryConvertDouble(propertyValueType, value) ??
                                Convert.ChangeType(value, propertyValueType, new CultureInfo("en"));

                propertyInfo.SetValue(result, newVal);
            }
            catch (Exception ex)
            {
                // Failed conversions, including date or time strings that cannot be parsed, are
                // logged and leave the property unset.
                Logger.Log($"ObjectType={result.GetType()}; forType={idocProperty.ForType}; type={typeof(T).Name}; propertyName={propertyInfo.Name}; value={value as string}", Severity.Warning);
                Logger.Log(ex.Message, Severity.Warning);
                Logger.Log(ex.StackTrace, Severity.Warning);
            }
            return result;
        }

        /// <summary>
        /// Turns a string into a decimal where a minus sign may sit anywhere, also after the
        /// number. Example: " 12.50-" loses its spaces and the minus, parses as 12.50 and becomes
        /// -12.50.
        /// </summary>
        private object TryConvertDecimal<T>(Type type, T value)
        {
            var val = value as string;
            if (val == null || type != typeof(decimal)) return null;

            decimal result = 0;
            
            val = Regex.Replace(val, @"\s+", "");
            int index = val.IndexOf('-');
            if (index >= 0)
            {
                val = val.Replace("-", string.Empty);
            }
            
            // Only a decimal point is allowed, so text with thousands separators or other letters
            // fails and the result stays 0 rather than raising an error.
            decimal.TryParse(val, NumberStyles.AllowDecimalPoint, new CultureInfo("en"), out result);

            if (index >= 0)
            {
                result *= -1;
            }

            return result;
        }
        
        /// <summary>
        /// Works like TryConvertDecimal for double, with the same handling of minus signs, spaces
        /// and parse failures giving 0.
        /// </summary>
        private object TryConvertDouble<T>(Type type, T value)
        {
            var val = value as string;
            if (val == null || type != typeof(double)) return null;

            double result = 0;

            val = Regex.Replace(val, @"\s+", "");
            int index = val.IndexOf('-');
            if (index >= 0)
            {
                val = val.Replace("-", string.Empty);
            }

            double.TryParse(val, NumberStyles.AllowDecimalPoint, new CultureInfo("en"), out result);

            if (index >= 0)
            {
                result *= -1;
            }

            return result;
        }

        /// <summary>
        /// Tries several patterns in turn: a month-first pattern with time for values holding '/',
        /// then the attribute or default pattern, then the alternate or compact default pattern,
        /// then ISO 8601 with offset.
        /// </summary>
        private object TryConvertDateTime<T>(IdocPropertyAttribute idocProperty, Type type, T value)
        {
            var val = value as string;

            if (val == null || type != typeof(DateTime) || String.IsNullOrWhiteSpace(DateFormat)) return null;

            string format = idocProperty.DateFormat ?? DateFormat;
            // Spaces are stripped from both pattern and value, so a pattern with a space between
            // date and time still lines up with the value.
            format = format.Replace(" ", "");
            bool success = false;
            DateTime result = DateTime.MinValue;

            if (val.Contains("/"))
            {
                val = val.Replace("/", ".");
                format = "MM.dd.yyyy HH:mm:ss";
                success = DateTime.TryParseExact(val, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out result);
            }
            else
            {
                val = val.Replace(" ", "");
            }
            
            if (!success)
            {
                success = DateTime.TryParseExact(val, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out result);
            }

            if (!success)
            {
                // With the default pattern and no alternate, this tries the default with its '-'
                // and '.' removed, a compact year-month-day form.
                format = idocProperty.AlternateDateFormat ?? DateFormat.Replace("-", "").Replace(".", "");
                format = format.Replace(" ", "");
                success = DateTime.TryParseExact(val, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out result);
            }

            if (!success)
            {
                format = "yyyy-MM-ddTHH:mm:ssK";
                success = DateTime.TryParseExact(val, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out result);
            }

            // The four all-zero or minimum literals are accepted without error and return
            // DateTime.MinValue, the value a failed parse leaves behind.
            if (!success && val != "0000-00-00" && val != "0001-01-01" && val != "00000000" && val != "00010101")
            {
                throw new Exception($"Cannot parse {val} to {format} or {idocProperty.AlternateDateFormat}");
            }

            return result;
        }

        /// <summary>
        /// Parses with the attribute or default time pattern, then an alternate; the default path
        /// tries "hh\:mm\:ss" and then "hhmmss", so "083000" gives 8 h 30 min.
        /// </summary>
        private object TryConvertTimeSpan<T>(IdocPropertyAttribute idocProperty, Type type, T value)
        {
            var val = value as string;

            if (val == null || type != typeof(TimeSpan) || String.IsNullOrWhiteSpace(TimeFormat)) return null;

            string format = idocProperty.TimeFormat ?? TimeFormat;
            val = val.Replace(" ", "");
            TimeSpan result = TimeSpan.MinValue;

            // Lowercasing turns "HH" into "hh" as TimeSpan patterns require; colons must be
            // escaped as literal characters for TimeSpan.TryParseExact.
            string originalFormat = format.ToLower().Replace(" ", "");
            format = originalFormat.Replace(":", @"\:");
            bool success = TimeSpan.TryParseExact(val, format, CultureInfo.CurrentCulture, TimeSpanStyles.None, out result);

            if (!success)
            {
                format = idocProperty.AlternateTimeFormat ?? originalFormat.Replace(":", "");
                success = TimeSpan.TryParseExact(val, format, CultureInfo.CurrentCulture, TimeSpanStyles.None, out result);
            }

            //Sonderfall: Auf der anderen Seite 24h, aber Rückgabe 0
            if (val.Equals("24:00"))
            {
                // This check follows the parsing, so "24:00" returns one day whether or not a
                // pattern matched.
                return TimeSpan.FromDays(1);
            }
            
            // The two zero literals are accepted and return TimeSpan.Zero, the value a failed
            // parse leaves behind.
            if (!success && val != "00:00:00" && val != "000000")
            {
                throw new Exception($"Cannot parse {val} to {format} or {idocProperty.AlternateTimeFormat}");
            }

            return result;
        }

        #endregion

        /// <summary>
        /// Returning true means that, once this converter is added to a serializer's converter
        /// list, it claims every type handed to that serializer.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            // Nur damit sich der IDocJsonKonverter angesprochen fühlt
            return true;
        }
    }
}
