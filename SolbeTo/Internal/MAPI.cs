/*
 * Collects To recipients and attachment paths, then hands them to Simple MAPI in one MAPISendMail
 * call that shows the mail program's send window. Each list is copied into one unmanaged block of
 * structures just before the call and freed, strings included, right after it. The instance
 * therefore keeps no native memory between sends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace SolbeTo.Internal
{
    /// <summary>
    /// A mail handed to the user's mail program through Windows Simple MAPI (MAPISendMail in
    /// MAPI32.DLL), which shows it for the user to send.
    /// </summary>
    public class MAPI
    {
        /// <summary>
        /// MapiLogonUi lets MAPI ask the user to log on when needed; MapiDialog makes the mail
        /// program show the message instead of sending it at once.
        /// </summary>
        private const int MapiLogonUi = 0x00000001;
        private const int MapiDialog = 0x00000008;
        /// <summary>
        /// Recipient class of a primary (To) recipient.
        /// </summary>
        private const int MapiTo = 1;

        private readonly List<MapiRecipDesc> _recipients = new List<MapiRecipDesc>();
        private readonly List<string> _attachments = new List<string>();

        public void AddRecipientTo(string email)
        {
            // The SMTP: prefix marks the text as an internet address for MAPI, and the same email
            // also serves as the display name.
            _recipients.Add(new MapiRecipDesc { recipClass = MapiTo, name = email, address = "SMTP:" + email });
        }

        public void AddAttachment(string path)
        {
            _attachments.Add(path);
        }

        /// <summary>
        /// Returns the MAPI result code, 0 when the mail program took the mail.
        /// </summary>
        public int SendMailPopup(string subject, string body)
        {
            var message = new MapiMessage { subject = subject, noteText = body };
            var recipients = ToMemory(_recipients);
            // Position -1 keeps each attachment out of the body text; name is the file name the
            // mail shows, taken from the path.
            var files = ToMemory(_attachments.ConvertAll(a => new MapiFileDesc { position = -1, path = a, name = Path.GetFileName(a) }));
            try
            {
                message.recipCount = _recipients.Count;
                message.recips = recipients;
                message.fileCount = _attachments.Count;
                message.files = files;
                // No session or parent window is passed. MapiMessage is a sequential class, so the
                // native code receives a pointer to its fields.
                return MAPISendMail(IntPtr.Zero, IntPtr.Zero, message, MapiLogonUi | MapiDialog, 0);
            }
            finally
            {
                // This runs in finally, so the blocks are released even when the call throws; the
                // counts must match the list sizes used in ToMemory.
                Free<MapiRecipDesc>(recipients, _recipients.Count);
                Free<MapiFileDesc>(files, _attachments.Count);
            }
        }

        /// <summary>
        /// MAPI takes each list as one block of structures side by side.
        /// </summary>
        private static IntPtr ToMemory<T>(List<T> items)
        {
            if (items.Count == 0)
            {
                return IntPtr.Zero;
            }

            var size = Marshal.SizeOf(typeof(T));
            var block = Marshal.AllocHGlobal(size * items.Count);
            for (var i = 0; i < items.Count; i++)
            {
                // Each structure goes at its own offset, e.g. the third at block + 2 * size; false
                // because the fresh block holds nothing to free.
                Marshal.StructureToPtr(items[i], block + i * size, false);
            }

            return block;
        }

        private static void Free<T>(IntPtr block, int count)
        {
            if (block == IntPtr.Zero)
            {
                return;
            }

            var size = Marshal.SizeOf(typeof(T));
            for (var i = 0; i < count; i++)
            {
                // DestroyStructure frees the ANSI strings that StructureToPtr allocated for each
                // element before the block itself is freed.
                Marshal.DestroyStructure(block + i * size, typeof(T));
            }

            Marshal.FreeHGlobal(block);
        }

        [DllImport("MAPI32.DLL")]
        private static extern int MAPISendMail(IntPtr session, IntPtr uiParam, MapiMessage message, int flags, int reserved);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiMessage
        {
            public int reserved;
            public string subject;
            public string noteText;
            public string messageType;
            public string dateReceived;
            public string conversationId;
            public int flags;
            public IntPtr originator;
            public int recipCount;
            public IntPtr recips;
            public int fileCount;
            public IntPtr files;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiRecipDesc
        {
            public int reserved;
            public int recipClass;
            public string name;
            public string address;
            public int entryIdSize;
            public IntPtr entryId;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiFileDesc
        {
            public int reserved;
            public int flags;
            public int position;
            public string path;
            public string name;
            public IntPtr fileType;
        }
    }
}
