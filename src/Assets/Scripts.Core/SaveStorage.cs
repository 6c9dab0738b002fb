/*
 * Abstract storage of named JSON records. Read, Write and Delete return result objects that
 * callers poll through IsCompleted and IsSuccess, and a read result exposes its data as a
 * JsonReader. A read result owns that reader and should be disposed once the data has been parsed.
 */
using LitJson;
using System;
using UnityEngine;

namespace BravelandOnline.Core
{
    public abstract class SaveStorage
    {
        public abstract SaveStorageReadResult Read(string name);

        public abstract SaveStorageWriteResult Write(string name, Action<object, JsonWriter> writer, object data);

        public abstract SaveStorageWriteResult Delete(string name);

        protected SaveStorage()
        {
        }
    }

    public abstract class SaveStorageReadResult : ICompletable, IDisposable
    {
        protected bool disposed;

        protected SaveStorageReadResult()
        {
        }

        public bool IsCompleted { get; protected set; }
        public bool IsSuccess { get; protected set; }
        public JsonReader Data { get; protected set; }

        /// <summary>
        /// Disposes the reader if one was set and marks the result as disposed.
        /// </summary>
        public virtual void Dispose()
        {
            if (Data != null)
                Data.Dispose();
            disposed = true;
        }
    }

    public abstract class SaveStorageWriteResult : ICompletable
    {
        protected SaveStorageWriteResult()
        {
        }

        public bool IsCompleted { get; protected set; }
        public bool IsSuccess { get; protected set; }
    }
}
