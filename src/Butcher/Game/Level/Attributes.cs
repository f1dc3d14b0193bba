/*
 * Declares attributes that tag fields and properties for the level spawner system. They carry a
 * default value, former names, a converter method name with its target property, or a directory
 * and type for a file drop-down. Only the converter attribute has behavior: it calls a named
 * method on the target object through reflection.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace Butcher.Game.Level
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class SpawnerAttribute : Attribute
    {
        public object defaultValue;
        public bool hasDefault;

        public SpawnerAttribute() { }
        /// <summary>
        /// Only this overload sets hasDefault, so a default of null can still be told apart from
        /// having no default.
        /// </summary>
        public SpawnerAttribute(object defaultValue)
        {
            this.defaultValue = defaultValue;
            this.hasDefault = true;
        }
    }
    
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ReadOnlyAttribute : Attribute
    {
        public ReadOnlyAttribute() { }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple=true)]
    public class SpawnerOldNameAttribute : Attribute
    {
        public string oldName;
        public SpawnerOldNameAttribute(string oldName)
        {
            this.oldName = oldName;
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class SpawnerConverterAttribute : Attribute
    {
        public string converterFunction;
        public string newPropertyName;

        public SpawnerConverterAttribute(string converterFunction, string newPropertyName)
        {
            this.converterFunction = converterFunction;
            this.newPropertyName = newPropertyName;
        }

        /// <summary>
        /// Looks up converterFunction as a public method on obj's runtime type and throws if there
        /// is none. The method is called with value and an empty out slot, must return bool, and
        /// its out result is read back from args[1].
        /// </summary>
        public bool Convert(object obj, object value, out object newValue)
        {
            MethodInfo info = obj.GetType().GetMethod(converterFunction);
            if (info == null)
                throw new Exception("No converter found: " + converterFunction + " in type " + obj.GetType());

            object[] args =  new object[] { value, null };
            bool r = (bool)info.Invoke(obj, args);

            newValue = args[1];
            return r;
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class SpawnerFileDropDownAttribute : Attribute
    {
        public string directory;
        public Type type;

        public SpawnerFileDropDownAttribute(string dir, Type type)
        {
            this.directory = dir;
            this.type = type;
        }
    }
}
