using System;
using System.Reflection;

namespace NDde.Foundation
{
    /// <summary>
    /// Base class for DDE event arguments, with a reflection-based ToString shared by subclasses.
    /// </summary>
    internal abstract class DdemlEventArgs : EventArgs
    {
        #region Methods

        public override string ToString()
        {
            string result = "";
            // Public instance properties, including those of the subclass, are read through
            // GetType. For example, a registration event with Service "abc" produces
            // "Service=abc". A property whose value is null throws a NullReferenceException from
            // ToString.
            foreach (PropertyInfo property in GetType().GetProperties())
            {
                if (result.Length == 0)
                {
                    // The first pair has no leading space. Each later pair is preceded by a single
                    // space.
                    result += 
                        property.Name + "=" + 
                        property.GetValue(this, null).ToString();
                }
                else
                {
                    result +=
                        " " + property.Name + "=" +
                        property.GetValue(this, null).ToString();
                }
            }
            return result;
        }

        #endregion
    }
}
