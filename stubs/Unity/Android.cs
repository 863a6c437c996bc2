// Stand-in for Unity's bridge to Android's Java classes (a device is not here): each call is
// recorded in AndroidJavaObject.Calls and printed, and an object returned by a call is named after
// that call.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        public static readonly List<string> Calls = new List<string>();
        private readonly string mClassName;

        public AndroidJavaObject(string className)
        {
            mClassName = className;
        }

        public void Call(string methodName, params object[] args)
        {
            Record<object>(methodName + "(" + string.Join(", ", args) + ")");
        }

        protected T Record<T>(string member)
        {
            string call = mClassName + "." + member;
            lock (Calls)
                Calls.Add(call);
            Console.WriteLine("Android: " + call);
            return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(call) : default(T);
        }

        public override string ToString()
        {
            return mClassName;
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }

        public T GetStatic<T>(string fieldName)
        {
            return Record<T>(fieldName);
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            return Record<T>(methodName + "(" + string.Join(", ", args) + ")");
        }
    }
}
