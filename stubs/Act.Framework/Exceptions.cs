// Stand-in for the CRM engine's exceptions that the site catches.
using System;

namespace Act.Framework
{
    [Serializable]
    public class InvalidLogonException : Exception
    {
        public InvalidLogonException() : base("Invalid user name or password.") { }
    }

    [Serializable]
    public class InactiveUserException : Exception
    {
        public InactiveUserException() : base("The user is not active.") { }
    }

    [Serializable]
    public class DatabaseNotFoundException : Exception
    {
        public DatabaseNotFoundException(string message) : base(message) { }
    }

    [Serializable]
    public class PermissionDeniedException : Exception { }

    [Serializable]
    public class DuplicateEntityException : Exception { }
}
