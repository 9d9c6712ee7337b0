// Stand-in for the engine's bridge to Java. The phone is not here: a Java class is the stand-in
// C# class of the same full name (stubs/Phone), whose methods are called by name.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        readonly Type _class;
        readonly object _object;

        public AndroidJavaObject(string className, params object[] args)
        {
            _class = Type.GetType(className) ?? throw new Exception("java.lang.ClassNotFoundException: " + className);
            _object = Activator.CreateInstance(_class, args);
        }

        AndroidJavaObject(object obj)
        {
            _class = obj.GetType();
            _object = obj;
        }

        public void Call(string methodName, params object[] args)
        {
            _class.GetMethod(methodName).Invoke(_object, args);
        }

        public T Call<T>(string methodName, params object[] args)
        {
            object result = _class.GetMethod(methodName).Invoke(_object, args);
            if (typeof(T) == typeof(AndroidJavaObject) && result != null)
            {
                return (T)(object)new AndroidJavaObject(result);
            }
            return (T)result;
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            return Call<T>(methodName, args);
        }
    }
}
