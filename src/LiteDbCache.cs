/*
 * Keeps a LiteDB-backed store for one class type T, with its database file in a folder built from
 * the type's full name under a given base path. The public constructor and Create both run
 * InitDatabase. InitDatabase opens the file, gets a collection named after the type and adds an
 * index for each property marked with LiteDbIndex. Get reads an item by id. Set finds the value's
 * Id property, inserts when no stored item has that id and updates otherwise, then returns what
 * the collection holds afterwards. Dispose releases the database.
 */
using LiteDB;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using QuaraNo.Cms.Common;
using QuaraNo.Common.IO;

namespace QuaraNo.Cms.LiteDBCache
{
    public class LiteDbCache<T> : IDisposable
        where T : class, new()
    {
        protected virtual string CachePath { get; set; }
        protected virtual string CacheFilename { get; set; }
        protected virtual string CollectionName { get; set; }

        protected virtual LiteDatabase _db { get; set; }
        protected virtual ILiteCollection<T> _collection { get; set; }

        private PropertyInfo _idProperty;

        /// <summary>
        /// Leaves the database unopened, so callers such as Create must run InitDatabase before Get
        /// or Set is used.
        /// </summary>
        protected LiteDbCache()
        {
        }

        public LiteDbCache(CmsApplicationInfo applicationInfo)
        {
            this.InitDatabase(applicationInfo.PrivateStoragePath);
        }

        /// <summary>
        /// Creates cache with the given file path, db file and the type's name
        /// </summary>
        public static LiteDbCache<T> Create(string basePath)
        {
            LiteDbCache<T> instance = new LiteDbCache<T>();
            instance.InitDatabase(basePath);
            return instance;
        }

        protected virtual void InitDatabase(string basePath)
        {
            Type type = typeof(T);

            // Building the folder from the full name rather than the short name keeps same-named
            // types from different namespaces apart, as long as their sanitized names differ.
            this.CachePath = PathHelpers.Normalize(basePath, type.FullName.LettersDigitsOnly('_'));
            this.CacheFilename = "cache.db";
            this.CollectionName = type.Name.LettersDigitsOnly('_');

            // The type's folder is created on first use.
            if (!PathHelpers.DirectoryExists(this.CachePath))
            {
                Directory.CreateDirectory(this.CachePath);
            }

            string fullDbFilePath = PathHelpers.Normalize(this.CachePath, this.CacheFilename);

            // iOS requires EXCLUSIVE mode to initialize the DB at init
            if (OS.Current == OS.RunningOS.iOS)
            {
                _db = new LiteDatabase(new ConnectionString($@"Filename={fullDbFilePath};upgrade=true;mode=Exclusive"), null);
            }
            else
            {
                _db = new LiteDatabase(new ConnectionString($@"Filename={fullDbFilePath};upgrade=true"), null);
            }
            
            // Documents whose id is empty get an ObjectId assigned on insert.
            _collection = _db.GetCollection<T>(this.CollectionName, BsonAutoId.ObjectId);

            // SetupIndexes writes through _collection rather than its parameter, so it must run
            // after the assignment above.
            SetupIndexes(_collection);
        }

        protected virtual void SetupIndexes(ILiteCollection<T> collection)
        {
            // Only public properties that carry LiteDbIndex produce an index, and Unique comes
            // from the attribute.
            IEnumerable<(PropertyInfo Property, LiteDbIndex Attribute)> propertyInfos = typeof(T).GetProperties()
                .Select(p => (Property: p, Attribute: p.GetCustomAttribute<LiteDbIndex>()))
                .Where(p => p.Attribute != null);

            foreach (var propInfo in propertyInfos)
            {
                _collection.EnsureIndex(propInfo.Property.Name, propInfo.Attribute.Unique);
            }
        }

        /// <summary>
        /// Closes the data file, so the type's cache can be opened again.
        /// </summary>
        public virtual void Dispose()
        {
            // The null check covers an instance whose InitDatabase never ran.
            _db?.Dispose();
        }

        public virtual T Get(BsonValue id)
        {
            return _collection.FindById(id);
        }

        public virtual T Set(T value)
        {
            if (value == null) 
            { 
                throw new NullReferenceException();
            }

            // Locking the instance serializes the lookup-then-write sequence, so two concurrent
            // Set calls on one cache cannot both take the insert branch for the same id.
            lock (this)
            {
                if (_idProperty == null)
                {
                    // The Id property is found once, by a case-insensitive name match, and kept
                    // for later calls.
                    _idProperty = typeof(T).GetProperties().FirstOrDefault(p => string.Equals(p.Name, "id", StringComparison.OrdinalIgnoreCase));
                }
                if (_idProperty == null)
                {
                    throw new Exception($"Type {typeof(T)} contains no Id property");
                }
                if (_idProperty.PropertyType.IsNullable())
                {
                    throw new Exception($"Id property is a nullable type. Type={typeof(T)}");
                }

                // A null id skips the lookup and leads to an insert. Otherwise the stored item
                // decides the branch: with nothing stored under id 5, an item with id 5 is
                // inserted, and a second Set with id 5 updates it.
                object id = GetNoneNullableValue(_idProperty.GetValue(value));
                T cachedValue = id == null ? default : Get(new BsonValue(id));

                if (cachedValue == null)
                {
                    BsonValue insertedId = _collection.Insert(value);
                    // Reading back by the id that Insert returns gives the caller the stored form,
                    // including any id assigned during the insert.
                    cachedValue = Get(insertedId);
                }
                else
                {
                    _collection.Update(value);
                    cachedValue = Get(new BsonValue(id));
                }

                return cachedValue;
            }
        }

        /// <summary>
        /// Converts a nullable value to its non-nullable value
        /// </summary>
        protected object GetNoneNullableValue(object value)
        {
            Type type = value?.GetType();
            if (type == null)
            {
                return value;
            }

            // A null value passes straight through. Otherwise GetValueOrDefault is called by
            // reflection only when the runtime type is a Nullable<X>, and any other value is
            // returned as is.
            if (type.IsValueType && Nullable.GetUnderlyingType(type) != null)
            {
                Type underlyingType = Nullable.GetUnderlyingType(type);
                return
                    typeof(Nullable<>)
                        .MakeGenericType(underlyingType) // Get a Nullable<X> type
                        .GetMethod("GetValueOrDefault") // Get Nullable<X>.GetValueOrDefault() method
                        .Invoke(value, null); // Call this value's ...GetValueOrDefault(); with no parameters
            }

            // Not a nullable type; return the value
            return value;
        }
    }
}
