// Stand-in for the exceptions of the CRM engine that the site catches.
using System;

namespace Act.Framework
{
    [Serializable]
    public class InvalidLogonException : Exception
    {
        public InvalidLogonException() : base("Invalid user name or password.") { }
        public InvalidLogonException(string message) : base(message) { }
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
    public class PermissionDeniedException : Exception
    {
        public PermissionDeniedException(string message) : base(message) { }
    }

    [Serializable]
    public class DuplicateEntityException : Exception
    {
        public DuplicateEntityException(string message) : base(message) { }
    }
}
