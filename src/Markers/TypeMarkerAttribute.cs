/*
 * Defines a sealed attribute that takes a Type argument when applied.
 */
using System;

namespace Markers
{
    public sealed class TypeMarkerAttribute : Attribute
    {
        /// <summary>
        /// The argument is not kept, so reflection cannot read it back.
        /// </summary>
        public TypeMarkerAttribute(Type type)
        {
        }
    }
}
