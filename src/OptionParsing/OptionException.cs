/*
 * An exception that pairs a message and optional inner exception with an option name, and carries
 * that name through serialization by writing it in GetObjectData and reading it back in the
 * serialization constructor.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
namespace OptionParsing
{
    [Serializable]
    public class OptionException : Exception
    {
        /// <summary>
        /// Typed object but only ever assigned strings here, so the cast in OptionName holds; stays
        /// null after the parameterless constructor.
        /// </summary>
        private object optionName;
        public OptionException()
        {
        }
        public OptionException(string message, string optionName)
            : base(message)
        {
            this.optionName = optionName;
        }
        public OptionException(string message, string optionName, Exception innerException)
            : base(message, innerException)
        {
            this.optionName = optionName;
        }
        protected OptionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Entry key comes from the resource string lookup, not a literal.
            this.optionName = info.GetString(StringResources.ResourceStrings.f2culSPJYK(15074));
        }
        public string OptionName
        {
            get
            {
                return (string)this.optionName;
            }
        }
        [SecurityPermission(SecurityAction.LinkDemand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Base fields go in first so message and inner exception survive too.
            base.GetObjectData(info, context);
            info.AddValue(StringResources.ResourceStrings.f2culSPJYK(15098), this.optionName);
        }
    }
}
