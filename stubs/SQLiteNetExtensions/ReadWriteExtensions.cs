// Stand-in for SQLiteNetExtensionsAsync (namespace SQLiteNetExtensionsAsync.Extensions): the extension
// methods on sqlite-net's SQLiteAsyncConnection that MisaNor calls to read, write and delete objects
// together with their related rows, following the attributes of SQLiteNetExtensions.Attributes.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace SQLiteNetExtensionsAsync.Extensions
{
    /// <summary>
    /// Reads and writes objects with their relationships. Reads fill every relationship property one level
    /// deep; with recursive = true they go on through relationships marked CascadeRead. Writes store the
    /// element, copy primary keys into the foreign keys and, with recursive = true, also write the objects of
    /// relationships marked CascadeInsert. Recursive deletes follow relationships marked CascadeDelete.
    /// </summary>
    public static class ReadWriteExtensions
    {
        public static Task<List<T>> GetAllWithChildrenAsync<T>(this SQLiteAsyncConnection conn, Expression<Func<T, bool>> filter = null,
            bool recursive = false, CancellationToken cancellationToken = default) where T : new()
        {
            return Run(conn, c =>
            {
                TableQuery<T> query = c.Table<T>();
                List<T> items = (filter == null ? query : query.Where(filter)).ToList();
                Loader loader = new Loader(c, recursive, cancellationToken);
                foreach (T item in items)
                {
                    loader.LoadAll(item);
                }
                return items;
            }, cancellationToken);
        }

        /// <summary>
        /// Fills the relationship properties of the element; an element that is a collection of objects has the
        /// relationships of each of its items filled. A null element is left alone.
        /// </summary>
        public static Task GetChildrenAsync<T>(this SQLiteAsyncConnection conn, T element, bool recursive = false,
            CancellationToken cancellationToken = default)
        {
            return Run(conn, c =>
            {
                Loader loader = new Loader(c, recursive, cancellationToken);
                foreach (object item in Items(element))
                {
                    loader.LoadAll(item);
                }
                return true;
            }, cancellationToken);
        }

        public static Task GetChildAsync<T>(this SQLiteAsyncConnection conn, T element, Expression<Func<T, object>> propertyExpression,
            bool recursive = false, CancellationToken cancellationToken = default)
        {
            Expression body = propertyExpression.Body is UnaryExpression unary ? unary.Operand : propertyExpression.Body;
            string name = ((MemberExpression)body).Member.Name;
            return Run(conn, c =>
            {
                Relationship relationship = Relationships(element.GetType()).First(r => r.Property.Name == name);
                new Loader(c, recursive, cancellationToken).Load(element, relationship);
                return true;
            }, cancellationToken);
        }

        public static Task<T> GetWithChildrenAsync<T>(this SQLiteAsyncConnection conn, object pk, bool recursive = false,
            CancellationToken cancellationToken = default) where T : new()
        {
            return Run(conn, c =>
            {
                T element = c.Get<T>(pk);
                new Loader(c, recursive, cancellationToken).LoadAll(element);
                return element;
            }, cancellationToken);
        }

        public static Task InsertWithChildrenAsync(this SQLiteAsyncConnection conn, object element, bool recursive = false)
        {
            return Write(conn, new[] { element }, false, recursive);
        }

        public static Task InsertOrReplaceWithChildrenAsync(this SQLiteAsyncConnection conn, object element, bool recursive = false)
        {
            return Write(conn, new[] { element }, true, recursive);
        }

        public static Task InsertOrReplaceAllWithChildrenAsync(this SQLiteAsyncConnection conn, IEnumerable elements, bool recursive = false)
        {
            return Write(conn, elements, true, recursive);
        }

        /// <summary>
        /// Deletes the element; with recursive = true also the objects of its CascadeDelete relationships: loaded
        /// ManyToOne/OneToOne objects, the rows whose foreign key points to it (OneToMany, inverse OneToOne) and
        /// its rows in ManyToMany intermediate tables.
        /// </summary>
        public static Task DeleteAsync(this SQLiteAsyncConnection conn, object element, bool recursive)
        {
            return DeleteAllAsync(conn, new[] { element }, recursive);
        }

        public static Task DeleteAllAsync(this SQLiteAsyncConnection conn, IEnumerable objects, bool recursive = false)
        {
            return Run(conn, c =>
            {
                c.RunInTransaction(() =>
                {
                    Deleter deleter = new Deleter(c, recursive);
                    foreach (object element in objects)
                    {
                        deleter.Delete(element);
                    }
                });
                return true;
            }, default);
        }

        private static Task Write(SQLiteAsyncConnection conn, IEnumerable elements, bool replace, bool recursive)
        {
            return Run(conn, c =>
            {
                c.RunInTransaction(() =>
                {
                    Writer writer = new Writer(c, replace, recursive);
                    foreach (object element in elements)
                    {
                        writer.Write(element);
                    }
                });
                return true;
            }, default);
        }

        private static Task<TResult> Run<TResult>(SQLiteAsyncConnection conn, Func<SQLiteConnection, TResult> work, CancellationToken cancellationToken)
        {
            return Task.Run(() =>
            {
                SQLiteConnectionWithLock connection = conn.GetConnection();
                using (connection.Lock())
                {
                    return work(connection);
                }
            }, cancellationToken);
        }

        #region Relationships

        private static readonly ConcurrentDictionary<Type, List<Relationship>> RelationshipCache = new ConcurrentDictionary<Type, List<Relationship>>();

        /// <summary>
        /// One relationship property with the foreign keys it goes through.
        /// </summary>
        private sealed class Relationship
        {
            public PropertyInfo Property;
            public RelationshipAttribute Attribute;
            /// <summary>The related type (the item type for collections).</summary>
            public Type OtherType;
            /// <summary>ManyToOne / OneToOne: foreign key on the declaring type.</summary>
            public PropertyInfo LocalKey;
            /// <summary>OneToMany / inverse OneToOne: foreign key on the other type; ManyToMany: the intermediate's key to the declaring type.</summary>
            public PropertyInfo RemoteKey;
            /// <summary>ManyToMany: the intermediate's key to the other type.</summary>
            public PropertyInfo OtherKey;

            public bool Cascades(CascadeOperation operation) => (Attribute.CascadeOperations & operation) == operation;
        }

        /// <summary>
        /// The relationships of a type whose foreign keys can be found; the others are left out.
        /// </summary>
        private static List<Relationship> Relationships(Type type)
        {
            return RelationshipCache.GetOrAdd(type, t =>
            {
                List<Relationship> result = new List<Relationship>();
                foreach (PropertyInfo property in t.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    RelationshipAttribute attribute = property.GetCustomAttribute<RelationshipAttribute>(true);
                    if (attribute == null)
                    {
                        continue;
                    }

                    Relationship r = new Relationship { Property = property, Attribute = attribute, OtherType = ItemType(property.PropertyType) };
                    if (attribute is ManyToOneAttribute || attribute is OneToOneAttribute)
                    {
                        r.LocalKey = FindKey(t, attribute.ForeignKey, r.OtherType);
                        if (r.LocalKey == null && attribute is OneToOneAttribute)
                        {
                            r.RemoteKey = FindKey(r.OtherType, null, t);
                        }
                    }
                    else if (attribute is OneToManyAttribute)
                    {
                        r.RemoteKey = FindKey(r.OtherType, attribute.InverseForeignKey, t);
                    }
                    else if (attribute is ManyToManyAttribute manyToMany)
                    {
                        r.RemoteKey = FindKey(manyToMany.IntermediateType, attribute.InverseForeignKey, t);
                        r.OtherKey = FindKey(manyToMany.IntermediateType, null, r.OtherType, r.RemoteKey);
                        if (r.OtherKey == null)
                        {
                            r.RemoteKey = null;
                        }
                    }

                    // Relationships whose foreign key cannot be found are silently dropped here,
                    // so reads and writes skip that property. SQLite-Net Extensions instead throws
                    // an IncorrectRelationshipException when it meets such a relationship.
                    if (r.LocalKey != null || r.RemoteKey != null)
                    {
                        result.Add(r);
                    }
                }
                return result;
            });
        }

        /// <summary>
        /// The named property of a type, or its first [ForeignKey] property whose ForeignType is the target type
        /// (else a base or derived type of it).
        /// </summary>
        private static PropertyInfo FindKey(Type type, string name, Type target, PropertyInfo exclude = null)
        {
            if (name != null)
            {
                return type.GetProperty(name);
            }

            List<(PropertyInfo Property, Type ForeignType)> keys = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Select(p => (p, p.GetCustomAttribute<ForeignKeyAttribute>(true)?.ForeignType))
                .Where(k => k.Item2 != null && (exclude == null || k.p.Name != exclude.Name))
                .ToList();
            return keys.FirstOrDefault(k => k.ForeignType == target).Property
                ?? keys.FirstOrDefault(k => k.ForeignType.IsAssignableFrom(target) || target.IsAssignableFrom(k.ForeignType)).Property;
        }

        private static Type ItemType(Type type)
        {
            if (type.IsArray)
            {
                return type.GetElementType();
            }
            return type != typeof(string) && typeof(IEnumerable).IsAssignableFrom(type) && type.IsGenericType ? type.GetGenericArguments()[0] : type;
        }

        private static IEnumerable Items(object value)
        {
            if (value == null)
            {
                return Array.Empty<object>();
            }
            return value is IEnumerable items && !(value is string) ? items : new[] { value };
        }

        private static object PrimaryKey(SQLiteConnection c, object element)
        {
            return c.GetMapping(element.GetType()).PK?.GetValue(element);
        }

        private static string Column(SQLiteConnection c, Type type, PropertyInfo property)
        {
            return c.GetMapping(type).FindColumnWithPropertyName(property.Name).Name;
        }

        private static void SetValue(PropertyInfo property, object element, object value)
        {
            Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            property.SetValue(element, value == null || type.IsInstanceOfType(value) ? value : Convert.ChangeType(value, type));
        }

        /// <summary>
        /// Rows of a type whose column for the property equals the value (none for a null value).
        /// </summary>
        private static List<object> Where(SQLiteConnection c, Type type, PropertyInfo property, object value)
        {
            TableMapping mapping = c.GetMapping(type);
            return c.Query(mapping, $"select * from \"{mapping.TableName}\" where \"{Column(c, type, property)}\" = ?", value);
        }

        #endregion

        /// <summary>
        /// Fills relationship properties for one call. Every object read is kept by table and primary key, so an
        /// object met again (also through a cycle) is the same instance and is not loaded twice.
        /// </summary>
        private sealed class Loader
        {
            private readonly SQLiteConnection _c;
            private readonly bool _recursive;
            private readonly CancellationToken _cancellationToken;
            private readonly Dictionary<(Type, object), object> _known = new Dictionary<(Type, object), object>();
            private readonly HashSet<object> _loaded = new HashSet<object>(ReferenceEqualityComparer.Instance);

            public Loader(SQLiteConnection c, bool recursive, CancellationToken cancellationToken)
            {
                _c = c;
                _recursive = recursive;
                _cancellationToken = cancellationToken;
            }

            public void LoadAll(object element)
            {
                if (element == null || !_loaded.Add(element))
                {
                    return;
                }
                Known(element);
                foreach (Relationship relationship in Relationships(element.GetType()))
                {
                    Load(element, relationship);
                }
            }

            public void Load(object element, Relationship r)
            {
                _cancellationToken.ThrowIfCancellationRequested();
                Known(element);
                object value;
                List<object> items;
                if (r.LocalKey != null)
                {
                    object key = r.LocalKey.GetValue(element);
                    value = key == null ? null : Find(r.OtherType, key);
                    items = new List<object> { value };
                }
                else
                {
                    object pk = PrimaryKey(_c, element);
                    if (r.OtherKey != null)
                    {
                        TableMapping other = _c.GetMapping(r.OtherType);
                        TableMapping intermediate = _c.GetMapping(((ManyToManyAttribute)r.Attribute).IntermediateType);
                        string sql = $"select * from \"{other.TableName}\" where \"{other.PK.Name}\" in "
                            + $"(select \"{Column(_c, intermediate.MappedType, r.OtherKey)}\" from \"{intermediate.TableName}\" "
                            + $"where \"{Column(_c, intermediate.MappedType, r.RemoteKey)}\" = ?)";
                        items = _c.Query(other, sql, pk).Select(Known).ToList();
                    }
                    else
                    {
                        items = Where(_c, r.OtherType, r.RemoteKey, pk).Select(Known).ToList();
                        SetInverse(r, element, items);
                    }
                    value = r.Attribute is OneToOneAttribute ? items.FirstOrDefault() : Collection(r.Property.PropertyType, r.OtherType, items);
                }
                r.Property.SetValue(element, value);

                if (_recursive && r.Cascades(CascadeOperation.CascadeRead))
                {
                    foreach (object item in items)
                    {
                        LoadAll(item);
                    }
                }
            }

            private object Find(Type type, object key)
            {
                TableMapping mapping = _c.GetMapping(type);
                if (_known.TryGetValue((mapping.MappedType, key), out object known))
                {
                    return known;
                }
                object found = _c.Find(key, mapping);
                return found == null ? null : Known(found);
            }

            /// <summary>
            /// The instance already read for the object's table and key, else the object itself (then remembered).
            /// </summary>
            private object Known(object element)
            {
                object pk = PrimaryKey(_c, element);
                if (pk == null)
                {
                    return element;
                }
                (Type, object) key = (element.GetType(), pk);
                if (_known.TryGetValue(key, out object known))
                {
                    return known;
                }
                _known[key] = element;
                return element;
            }

            /// <summary>
            /// Points the loaded children back to the owner through their ManyToOne / OneToOne property that uses
            /// the same foreign key (or the property the attribute names).
            /// </summary>
            private static void SetInverse(Relationship r, object owner, List<object> children)
            {
                PropertyInfo inverse = r.Attribute.InverseProperty != null
                    ? r.OtherType.GetProperty(r.Attribute.InverseProperty)
                    : Relationships(r.OtherType).FirstOrDefault(o => o.LocalKey != null && o.LocalKey.Name == r.RemoteKey.Name
                        && o.Property.PropertyType.IsInstanceOfType(owner))?.Property;
                if (inverse == null || !inverse.PropertyType.IsInstanceOfType(owner))
                {
                    return;
                }
                foreach (object child in children)
                {
                    inverse.SetValue(child, owner);
                }
            }

            private static object Collection(Type propertyType, Type itemType, List<object> items)
            {
                if (propertyType.IsArray)
                {
                    Array array = Array.CreateInstance(itemType, items.Count);
                    for (int i = 0; i < items.Count; i++)
                    {
                        array.SetValue(items[i], i);
                    }
                    return array;
                }

                Type concrete = propertyType.IsInterface || propertyType.IsAbstract ? typeof(List<>).MakeGenericType(itemType) : propertyType;
                IList list = (IList)Activator.CreateInstance(concrete);
                foreach (object item in items)
                {
                    list.Add(item);
                }
                return list;
            }
        }

        /// <summary>
        /// Inserts (or replaces) elements for one call; each object is written once.
        /// </summary>
        private sealed class Writer
        {
            private readonly SQLiteConnection _c;
            private readonly bool _replace;
            private readonly bool _recursive;
            private readonly HashSet<object> _seen = new HashSet<object>(ReferenceEqualityComparer.Instance);

            public Writer(SQLiteConnection c, bool replace, bool recursive)
            {
                _c = c;
                _replace = replace;
                _recursive = recursive;
            }

            public void Write(object element)
            {
                if (element == null || !_seen.Add(element))
                {
                    return;
                }
                List<Relationship> relationships = Relationships(element.GetType());

                // Objects the element points to: written first when cascading, so their keys are known. A null
                // relationship object leaves the foreign key as it is.
                foreach (Relationship r in relationships.Where(r => r.LocalKey != null))
                {
                    object other = r.Property.GetValue(element);
                    if (other == null)
                    {
                        continue;
                    }
                    if (_recursive && r.Cascades(CascadeOperation.CascadeInsert))
                    {
                        Write(other);
                    }
                    SetValue(r.LocalKey, element, PrimaryKey(_c, other));
                }

                if (_replace)
                {
                    _c.InsertOrReplace(element);
                }
                else
                {
                    _c.Insert(element);
                }
                object pk = PrimaryKey(_c, element);

                foreach (Relationship r in relationships.Where(r => r.RemoteKey != null))
                {
                    object value = r.Property.GetValue(element);
                    if (value == null)
                    {
                        continue;
                    }
                    bool cascade = _recursive && r.Cascades(CascadeOperation.CascadeInsert);
                    if (r.OtherKey != null)
                    {
                        WriteLinks(r, pk, value, cascade);
                        continue;
                    }

                    // Children: their foreign key gets the element's key; not cascaded ones only have that column updated.
                    foreach (object child in Items(value))
                    {
                        SetValue(r.RemoteKey, child, pk);
                        if (cascade && !_seen.Contains(child))
                        {
                            Write(child);
                        }
                        else
                        {
                            UpdateColumn(child, r.RemoteKey, pk);
                        }
                    }
                }
            }

            /// <summary>
            /// Replaces the element's rows in the intermediate table by one row per related object.
            /// </summary>
            private void WriteLinks(Relationship r, object pk, object value, bool cascade)
            {
                Type intermediateType = ((ManyToManyAttribute)r.Attribute).IntermediateType;
                TableMapping intermediate = _c.GetMapping(intermediateType);
                _c.Execute($"delete from \"{intermediate.TableName}\" where \"{Column(_c, intermediateType, r.RemoteKey)}\" = ?", pk);
                foreach (object other in Items(value))
                {
                    if (cascade)
                    {
                        Write(other);
                    }
                    object link = Activator.CreateInstance(intermediateType);
                    SetValue(r.RemoteKey, link, pk);
                    SetValue(r.OtherKey, link, PrimaryKey(_c, other));
                    _c.Insert(link);
                }
            }

            private void UpdateColumn(object element, PropertyInfo property, object value)
            {
                TableMapping mapping = _c.GetMapping(element.GetType());
                object pk = mapping.PK?.GetValue(element);
                if (pk == null)
                {
                    return;
                }
                _c.Execute($"update \"{mapping.TableName}\" set \"{Column(_c, mapping.MappedType, property)}\" = ? where \"{mapping.PK.Name}\" = ?", value, pk);
            }
        }

        /// <summary>
        /// Deletes elements for one call; each row is deleted once.
        /// </summary>
        private sealed class Deleter
        {
            private readonly SQLiteConnection _c;
            private readonly bool _recursive;
            private readonly HashSet<object> _seen = new HashSet<object>(ReferenceEqualityComparer.Instance);
            private readonly HashSet<(Type, object)> _deleted = new HashSet<(Type, object)>();

            public Deleter(SQLiteConnection c, bool recursive)
            {
                _c = c;
                _recursive = recursive;
            }

            public void Delete(object element)
            {
                if (element == null || !_seen.Add(element))
                {
                    return;
                }
                Type type = element.GetType();
                object pk = PrimaryKey(_c, element);
                if (pk != null && !_deleted.Add((type, pk)))
                {
                    return;
                }
                _c.Delete(element);
                if (!_recursive)
                {
                    return;
                }

                foreach (Relationship r in Relationships(type).Where(r => r.Cascades(CascadeOperation.CascadeDelete)))
                {
                    object value = r.Property.GetValue(element);
                    if (r.LocalKey != null)
                    {
                        Delete(value);
                    }
                    else if (r.OtherKey != null)
                    {
                        Type intermediateType = ((ManyToManyAttribute)r.Attribute).IntermediateType;
                        _c.Execute($"delete from \"{_c.GetMapping(intermediateType).TableName}\" where \"{Column(_c, intermediateType, r.RemoteKey)}\" = ?", pk);
                    }
                    else
                    {
                        // Loaded children first (their own loaded relationships cascade too), then any other row pointing here.
                        foreach (object child in Items(value).Cast<object>().Concat(Where(_c, r.OtherType, r.RemoteKey, pk)))
                        {
                            Delete(child);
                        }
                    }
                }
            }
        }
    }
}
