/*
 * Persists one object of type TVal as a JSON file and keeps an in-memory copy. Subclasses supply
 * the file name and a default value, and the file sits under DeviceInfoService.DataPath unless
 * basePath is overridden. Reads go through get(), which returns the cached copy and reads the disk
 * through fetch() only when nothing is cached. The Update overloads compare old and new values as
 * JSON and call Store only when they differ, so an unchanged value causes no write.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Lip
{
    public abstract class DataRepository<TVal> where TVal : class
    {
        TVal cachedData;

        protected DataRepository()
        {
        }
        protected abstract string fileName { get; }

        protected abstract TVal defaultData { get; }

        protected virtual string basePath
        {
            get
            {
                return DeviceInfoService.DataPath;
            }
        }

        protected virtual string filePath
        {
            get
            {
                return Path.Combine(basePath, fileName);
            }
        }

        public TVal CachedData
        {
            get
            {
                return cachedData;
            }
        }

        /// <summary>
        /// Rereads the file even when a copy is cached; on a read error the old cache stays and
        /// defaultData is returned.
        /// </summary>
        public TVal Refresh()
        {
            return fetch();
        }

        public TVal Get()
        {
            return get();
        }

        public TVal Value
        {
            get
            {
                return get();
            }
        }

        /// <summary>
        /// Leaves cachedData as it is, so get() keeps returning a cached value; only a later
        /// fetch() meets the empty text, fails to parse it and returns defaultData.
        /// </summary>
        public async Task ClearAsync()
        {
            using (var sw = new StreamWriter(filePath))
            {
                await sw.WriteAsync(string.Empty);
            }
        }

        protected TVal fromJson(JObject json)
        {
            return json.ToObject<TVal>();
        }

        protected JObject toJson(TVal data)
        {
            return JObject.FromObject(data);
        }

        protected TVal get()
        {
            return cachedData != null ? cachedData : fetch();
        }

        /// <summary>
        /// The default returned on error is not cached, so while cachedData is null every get()
        /// reads the file again.
        /// </summary>
        protected TVal fetch()
        {
            try
            {
                var json = JObject.Parse(File.ReadAllText(filePath));
                var val = json?.ToObject<TVal>();
                cachedData = val;
                return val;
            }
            catch (Exception ex)
            {
                ex.Warn();
                return defaultData;
            }
        }

        public bool Store(TVal data)
        {
            try
            {
                if (data == null)
                {
                    return false;
                }
                using (var sw = new StreamWriter(filePath))
                {
                    var json = JObject.FromObject(data);
                    sw.Write(json.ToString());
                }
                // Set only after the write succeeds, so a failed write keeps the previous cache.
                cachedData = data;
                return true;
            }
            catch (Exception ex)
            {
                ex.Warn();
                return false;
            }
        }

        public bool Clear()
        {
            try
            {
                // Reset before writing, so the in-memory value is the default even if the write
                // fails.
                cachedData = this.defaultData;
                using (var sw = new StreamWriter(filePath))
                {
                    var json = JObject.FromObject(cachedData);
                    sw.Write(json.ToString());
                }
                return true;
            }
            catch (Exception ex)
            {
                ex.Warn();
                return false;
            }
        }

        public bool Update(TVal newData)
        {
            try
            {
                var data = get();
                // Equal JSON returns true without writing.
                if (data == null || !JToken.DeepEquals(JObject.FromObject(newData), JObject.FromObject(data)))
                {
                    return Store(newData);
                }
                return true;
            }
            catch (Exception ex)
            {
                ex.Warn();
                return false;
            }
        }

        public bool Update(Func<TVal, TVal> modificator)
        {
            try
            {
                var data = get();
                if (data == null)
                {
                    return false;
                }
                // The snapshot is taken before the callback, which may change the cached object in
                // place; an unchanged result returns false, unlike Update(TVal).
                var json = JObject.FromObject(data);
                var newData = modificator(data);
                if (!JToken.DeepEquals(JObject.FromObject(newData), json))
                {
                    return Store(newData);
                }
                return false;
            }
            catch (Exception ex)
            {
                ex.Warn();
                return false;
            }
        }

        public bool Update(Action<TVal> modificator)
        {
            try
            {
                var data = get();
                if (data == null)
                {
                    return false;
                }
                // data is normally the cached instance, so the callback edits the cache itself,
                // and this earlier snapshot is the only copy of the old state to compare with.
                var json = JObject.FromObject(data);
                modificator(data);
                if (!JToken.DeepEquals(JObject.FromObject(data), json))
                {
                    return Store(data);
                }
                return false;
            }
            catch (Exception ex)
            {
                ex.Warn();
                return false;
            }
        }
    }
}
