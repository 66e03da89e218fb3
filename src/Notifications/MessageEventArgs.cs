/*
 * Carries a text message as event data. The constructor first passes the new instance to
 * Dk0290X71vHVRVHV1L, then stores the text through Message, which reads and writes the private
 * message field.
 */
using System;
using System.Runtime.CompilerServices;

namespace Notifications {
    public partial class MessageEventArgs : EventArgs {
        private string message;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public MessageEventArgs(string message) {
            Dk0290X71vHVRVHV1L(this);
            Message = message;
        }

        public string Message {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                return message;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set {
                message = value;
            }
        }
    }
}
