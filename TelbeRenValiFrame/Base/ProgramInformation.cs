/*
 * Keeps the running program's identity in static properties that Setup fills from a
 * ProductConfiguration, which holds the same fields as plain settable properties. Before Setup
 * runs, Name and Standard read as empty strings, Version reads as an empty string, the four labels
 * are null and ReleaseDate is DateTime.MinValue.
 */
using System;

namespace TelbeRen.ValiFrame.Base
{
    public enum ProgramTypeE
    {
        KE
    }

    /// <summary>
    /// A program version; it reads as its version string.
    /// </summary>
    public class VFVersion
    {
        public VFVersion(string versionString)
        {
            VersionString = versionString;
        }

        public string VersionString { get; }

        public override string ToString()
        {
            return VersionString;
        }
    }

    /// <summary>
    /// What a product says about itself, as read from its JSON description.
    /// </summary>
    public class ProductConfiguration
    {
        public string Name { get; set; }
        public string Standard { get; set; }
        public string StandardLabelShort { get; set; }
        public string StandardLabelLong { get; set; }
        public string ProgramLabel { get; set; }
        public string PartnerProgramLabel { get; set; }
        public string Version { get; set; }
        public DateTime ReleaseDate { get; set; }
    }

    /// <summary>
    /// The running program's name, labels, version and release date, set once at start from its
    /// product configuration.
    /// </summary>
    public static class ProgramInformation
    {
        /// <summary>
        /// Setup never touches ProgramType; it has a public setter and reads as KE, the member with
        /// value 0, until it is assigned.
        /// </summary>
        public static ProgramTypeE ProgramType { get; set; }
        public static string Name { get; private set; } = "";
        public static string Standard { get; private set; } = "";
        public static string StandardLabelShort { get; private set; }
        public static string StandardLabelLong { get; private set; }
        public static string ProgramLabel { get; private set; }
        public static string PartnerProgramLabel { get; private set; }
        public static VFVersion Version { get; private set; } = new VFVersion("");
        public static DateTime ReleaseDate { get; private set; }

        /// <summary>
        /// Copies every field except the program type, and a second call overwrites the first. A
        /// null configuration throws NullReferenceException on its first access, before any
        /// property changes.
        /// </summary>
        public static void Setup(ProductConfiguration configuration)
        {
            // A null Name, Standard or Version becomes an empty string, so these three never read
            // as null; the labels pass through unchanged and may be null.
            Name = configuration.Name ?? "";
            Standard = configuration.Standard ?? "";
            StandardLabelShort = configuration.StandardLabelShort;
            StandardLabelLong = configuration.StandardLabelLong;
            ProgramLabel = configuration.ProgramLabel;
            PartnerProgramLabel = configuration.PartnerProgramLabel;
            Version = new VFVersion(configuration.Version ?? "");
            ReleaseDate = configuration.ReleaseDate;
        }
    }
}
