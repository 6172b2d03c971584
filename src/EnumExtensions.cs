/*
 * Turns an enum value into display text, using its [Description] attribute text when the member
 * has one and the member name otherwise.
 */
using System;
using System.ComponentModel;

namespace GalriNia.DataBase
{
    /// <summary>
    /// 枚举拓展
    /// </summary>
    public static class EnumExtensions
    {
        /// <summary>
        /// 获取枚举值的Description描述
        /// </summary>
        /// <param name="value">枚举值</param>
        /// <returns>Description描述文本，若无描述则返回枚举名称</returns>
        public static string GetDescription(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            // A value with no named member, such as a cast number, has no matching field and is
            // returned as its ToString text.
            if (field == null)
            {
                return value.ToString();
            }

            var attribute = (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));

            return attribute == null ? value.ToString() : attribute.Description;
        }
    }
}
