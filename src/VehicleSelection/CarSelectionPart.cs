using System;
using MelbeBex.Common.External.Text;
using System.Xml;

namespace MelbeBex.Common.External.VehicleSelection
{
    /// <summary>
    /// Superclass for Brand, Model, etc. Generally dead classes with NO logic attached.
    /// </summary>
    [Serializable]
    public abstract class CarSelectionPart : IComparable
    {
        /// <summary>
        /// Indicates whether the part is the result of a certain query.
        /// </summary>
        public virtual bool IsNew { get; set; }

        /// <summary>
        /// Indicates whether the part has changed.
        /// </summary>
        public virtual bool HasChanged { get; set; }

        /// <summary>
        /// Denotates the red circle on the selection tree.
        /// </summary>
        public virtual bool IsAllowed { get; set; }

        /// <summary>
        /// The xml node that a brand, model, year etc. is sourced from, containing the selection texts
        /// for all languages and a sorting value. This node must be added to the working xml tree 
        /// in order to display the selection in all languages and order it in a way that is likewise
        /// also language dependent.
        /// Don't forget to remove the node again if not needed anymore.
        /// Generally covered in the VehicleSelectionProvider. So use that one instead.
        /// </summary>
        public virtual XmlNode XmlNode { get; set; }

        /// <summary>
        /// Subclasses should always return just the ID itself.
        /// This is to avoid compounded IDs for TrackIt/Service records and leads to confusion.
        /// Use GetVehicleIDForTrackIt instead.
        /// </summary>
        public abstract string ID { get; }

        /// <summary>
        /// Subclasses should always return just the ID itself.
        /// This is to avoid compounded IDs for TrackIt/Service records and leads to confusion.
        /// Use GetVehicleIDForTrackIt instead.
        /// </summary>
        public abstract string GetID();

        public abstract string ToShortString();

        public abstract string GetSQLInsertCommand(string tableName);

        public override int GetHashCode()
        {
            return ID.GetHashCode();
        }

        public abstract int CompareTo(object obj);

        protected static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
