using System;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace ElteLix.PrintAgent.Interop
{
    /// <summary>
    /// Defines the available interface for the IKeyValueBag interface 
    /// The Key-Value bag provides a simple abstraction between the unmanaged and the managed layers.
    /// Primitive types are directly accessible. Other types are typically (internally) serialized to a transport format like XML.
    /// </summary>
    [Guid("cccc7fcc-ebfa-474d-b7b3-ddebd36bfe72")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface IKeyValueBag
    {
        /// <summary>
        /// Gets all the keys in the bag (as a defaulted array).
        /// </summary>
        [Description("Get all the keys")]
        string[] GetKeys();

        /// <summary>
        /// Returns whether the key exists as type.
        /// </summary>
        /// <param name="key">The Key.</param>
        [Description("Get whether the bag contains the specified key")]
        bool ContainsKey(string key);

        /// <summary>
        /// Gets a value by its key.
        /// </summary>
        /// <param name="key">The Key.</param>
        [Description("Get the value by a key")]
        object GetValue(string key);

        /// <summary>
        /// Gets a value as a string by its key
        /// </summary>
        /// <param name="key">The Key.</param>
        [Description("Get the value as string by a key")]
        string GetValueAsString(string key);

        /// <summary>
        /// Sets a string value to the key
        /// </summary>
        /// <param name="key">The Key.</param>
        /// <param name="value">The value.</param>
        [Description("Set a string value to the key")]
        void SetStringValue(string key, string value);
    }
}
