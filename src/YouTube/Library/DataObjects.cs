using System.Runtime.Serialization;
using System;
namespace YouTube.Library
{
    #region Exception Classes.

    ///<summary>Custom exception class used to represent if YouTube posting fails due to an authentication error.</summary>
    public class AuthenticationFailedException : Exception
    {
        ///<summary>constructor</summary>
        public AuthenticationFailedException()
        {
        }

        ///<summary>constructor</summary>
        public AuthenticationFailedException(string message)
          : base(message)
        {
        }

        ///<summary>constructor</summary>
        public AuthenticationFailedException(string message, Exception inner)
          : base(message, inner)
        {
        }

        /// <summary>
        /// Serialization constructor; it does not pass info or context to the base class, so the
        /// message is not restored.
        /// </summary>
        protected AuthenticationFailedException(SerializationInfo info, StreamingContext context)
        {
        }
    }

    ///<summary>Custom exception class used to represent if YouTube posting fails due to a generic error.</summary>
    public class UploadFailedException : Exception
    {
        ///<summary>constructor</summary>
        public UploadFailedException()
        {
        }

        ///<summary>constructor</summary>
        public UploadFailedException(string message)
          : base(message)
        {
        }

        ///<summary>constructor</summary>
        public UploadFailedException(string message, Exception inner)
          : base(message, inner)
        {
        }

        /// <summary>
        /// Serialization constructor; it does not pass info or context to the base class, so the
        /// message is not restored.
        /// </summary>
        protected UploadFailedException(SerializationInfo info, StreamingContext context)
        {
        }
    }

    ///<summary>Custom exception class used to represent if the is a problem retrieving the category list.</summary>
    public class GetCategoriesFailedException : Exception
    {
        ///<summary>constructor</summary>
        public GetCategoriesFailedException()
        {
        }

        ///<summary>constructor</summary>
        public GetCategoriesFailedException(string message)
          : base(message)
        {
        }

        ///<summary>constructor</summary>
        public GetCategoriesFailedException(string message, Exception inner)
          : base(message, inner)
        {
        }

        /// <summary>
        /// Serialization constructor; it does not pass info or context to the base class, so the
        /// message is not restored.
        /// </summary>
        protected GetCategoriesFailedException(SerializationInfo info, StreamingContext context)
        {
        }
    }

    ///<summary>Custom exception class used to represent if there is a problem retrieving the uploaded video URL.</summary>
    public class GetUrlFailedException : Exception
    {
        ///<summary>constructor</summary>
        public GetUrlFailedException()
        {
        }

        ///<summary>constructor</summary>
        public GetUrlFailedException(string message)
          : base(message)
        {
        }

        ///<summary>constructor</summary>
        public GetUrlFailedException(string message, Exception inner)
          : base(message, inner)
        {
        }

        /// <summary>
        /// Serialization constructor; it does not pass info or context to the base class, so the
        /// message is not restored.
        /// </summary>
        protected GetUrlFailedException(SerializationInfo info, StreamingContext context)
        {
        }
    }

    #endregion
}
