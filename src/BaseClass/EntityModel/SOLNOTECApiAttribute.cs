/*
 * A class-only attribute carrying a name that is fixed when the attribute is applied and can be
 * read but not set afterward.
 */
using System;

namespace SOLNOTEC.BaseClass.EntityModel
{
    [AttributeUsage(AttributeTargets.Class)]
    public class SOLNOTECApiAttribute : Attribute
    {
        public SOLNOTECApiAttribute(string name)
        {
            nameValue = name;
        }

        readonly string nameValue = string.Empty;
        public string name { get => nameValue; }
    }
}
