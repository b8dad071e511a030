using System;
using System.Collections.Generic;

namespace MelbeBex.Common.Protocol
{
    /// <summary>
    /// An OBD function and the places in the vehicle selection where it is found. Sorted by text.
    /// </summary>
    public class OBDFunction : IComparable<OBDFunction>
    {
        /// <summary>
        /// The id of the function's text.
        /// </summary>
        public int TextID { get; set; }

        /// <summary>
        /// The function's text.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// True where the function comes from an ISI protocol (one starting with "8").
        /// </summary>
        public bool IsFromISI { get; set; }

        /// <summary>
        /// The places where the function is found.
        /// </summary>
        public List<OBDFunctionLocation> Locations { get; set; }

        /// <summary>
        /// Compares by text.
        /// </summary>
        public int CompareTo(OBDFunction other)
        {
            return string.Compare(this.Text, other.Text, StringComparison.CurrentCulture);
        }

        /// <summary>
        /// A place where a function is found: an equipment and its protocol.
        /// </summary>
        public class OBDFunctionLocation
        {
            /// <summary>
            /// The equipment's id.
            /// </summary>
            public string vsPath { get; set; }

            /// <summary>
            /// The equipment's OBD protocol.
            /// </summary>
            public string OBD1_Prot { get; set; }

            /// <summary>
            /// The id of the help text.
            /// </summary>
            public int HelpID { get; set; }

            /// <summary>
            /// The function found here.
            /// </summary>
            public OBDFunction ParentFunction { get; set; }
        }
    }

    /// <summary>
    /// An adjustment.
    /// </summary>
    public class AdjustFunction : OBDFunction
    {
    }

    /// <summary>
    /// A coding.
    /// </summary>
    public class WRFunction : OBDFunction
    {
    }

    /// <summary>
    /// A test.
    /// </summary>
    public class AdjustTestFunction : OBDFunction
    {
    }
}
