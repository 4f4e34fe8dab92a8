/*
 * Marks a missing LeySer install and derives from ApplicationException.
 */
using System;

namespace QuickDeployment
{
    public class RegistryException : ApplicationException
    {
        public RegistryException(string msg) : base(msg)
        {
        }
    }
}
