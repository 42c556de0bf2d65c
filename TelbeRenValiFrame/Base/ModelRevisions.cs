using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace TelbeRen.ValiFrame.Base
{
    /// <summary>
    /// Names the instrument model that an enum member stands for.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ModelAttribute : Attribute
    {
        public ModelAttribute(string model)
        {
            Model = model;
        }

        public string Model { get; }
    }

    /// <summary>
    /// Names the firmware revision that an enum member stands for.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class RevisionAttribute : Attribute
    {
        public RevisionAttribute(string revision)
        {
            Revision = revision;
        }

        public string Revision { get; }
    }

    /// <summary>
    /// The models, each given as an enum member with a Model attribute, that an instrument driver
    /// supports.
    /// </summary>
    public class ModelRevisions
    {
        private ModelRevisions(IEnumerable<Enum> models)
        {
            Models = models.ToList();
        }

        public IReadOnlyList<Enum> Models { get; }

        public static ModelRevisions ForAnyRevision(params Enum[] models)
        {
            return new ModelRevisions(models);
        }

        /// <summary>
        /// Returns the text of the member's Model attribute, or its name when it has none.
        /// </summary>
        public static string ModelEnumToString(Enum model)
        {
            FieldInfo field = model.GetType().GetField(model.ToString());
            return field?.GetCustomAttribute<ModelAttribute>()?.Model ?? model.ToString();
        }
    }
}
