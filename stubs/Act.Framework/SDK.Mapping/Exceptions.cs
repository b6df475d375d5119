// Small working replacement of the engine SDK's mapping exceptions: the validation failure with its model state, and the refused delete.
using System;
using System.Web.Http.ModelBinding;

namespace Act.SDK.Mapping.Exceptions
{
    /// <summary>A validation failure; ModelState holds the errors that the reply reports.</summary>
    [Serializable]
    public class ModelStateException : Exception
    {
        public ModelStateException(string message) : base(message) { }

        public ModelStateDictionary ModelState { get; set; }
    }

    /// <summary>A delete that the records still linked to the item forbid.</summary>
    [Serializable]
    public class ForbiddenDeleteException : Exception
    {
        public ForbiddenDeleteException(string message) : base(message) { }
    }
}
