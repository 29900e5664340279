/*
 * Holds a symbol as an ordered list of name components and turns it into a dotted path with only
 * the first component quoted.
 */
using System;
using System.Collections.Generic;

namespace TiaOpennessHelper.Models
{
    public class Symbol
    {
        public List<string> Components { get; set; }
        public string SimpleAccessModifier { get; set; }

        public Symbol()
        {
            Components = new List<string>();
        }

        public override string ToString()
        {
            // Stays empty when Components is null or has no items; for ["Tag","a","b"] the loop
            // builds "Tag".a.b.
            string assignment = string.Empty;
            if (Components != null && Components.Count > 0)
            {
                assignment = String.Format("\"{0}\"", Components[0]);
                for (int i=1; i< Components.Count; i++)
                {
                    assignment += "." + Components[i];
                }
            }
            return assignment;
        }
    }
}
