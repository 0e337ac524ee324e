/*
 * Reads the text of the DescriptionAttribute attached to an enum member.
 */
using System;

namespace RpcClient.Rpc
{
    using System;
    using System.ComponentModel;
    using System.Reflection;

    public static class CommonExtensions
    {
        /// <summary>
        /// Returns null when that member carries no DescriptionAttribute.
        /// </summary>
        public static string GetDescription(this Enum value) => value.GetType()
            .GetField(value.ToString())
            .GetCustomAttribute<DescriptionAttribute>()
            ?.Description;
    }
}
