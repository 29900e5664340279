/*
 * Abstract base that gives each XML item a name and a TiaXmlType. It orders items by type alone,
 * so sorting a collection of them groups items of the same kind together.
 */
using System;
using TiaOpennessHelper.Enums;

namespace TiaOpennessHelper.Models
{
    public abstract class XmlInformation : IComparable
    {
        private string name;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        private TiaXmlType xmlType;

        public TiaXmlType XmlType
        {
            get { return xmlType; }
            set { xmlType = value; }
        }

        /// <summary>
        /// Items of equal type compare as 0 whatever their names; an argument that is not
        /// XmlInformation, null included, throws ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            XmlInformation p = obj as XmlInformation;

            if (p == null)
            {
                throw new ArgumentException("Object is not XmlInformation");
            }

            return this.XmlType.CompareTo(p.XmlType);
        }

    }
}
