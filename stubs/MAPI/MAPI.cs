// Stand-in for the small SendFileTo.MAPI mail class (its source is not in the tree): it hands a
// message with recipients and attachments to the desktop's Simple MAPI host (mapi32.dll,
// MAPISendMail), which pops up the mail client's compose window. The mail client is the host and
// is not rebuilt; without one (or off Windows) SendMailPopup throws.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace SendFileTo
{
    public class MAPI
    {
        const int MAPI_LOGON_UI = 0x00000001;
        const int MAPI_DIALOG = 0x00000008;
        const int MAPI_TO = 1;
        const int SUCCESS_SUCCESS = 0;
        const int MAPI_USER_ABORT = 1;

        readonly List<string> recipientsTo = new List<string>();
        readonly List<string> attachments = new List<string>();

        public void AddRecipientTo(string email)
        {
            recipientsTo.Add(email);
        }

        public void AddAttachment(string strAttachmentFileName)
        {
            attachments.Add(strAttachmentFileName);
        }

        /// <summary>Shows the mail client's compose window; returns the MAPI result code.</summary>
        public int SendMailPopup(string strSubject, string strBody)
        {
            MapiMessage msg = new MapiMessage();
            msg.subject = strSubject;
            msg.noteText = strBody;
            try
            {
                msg.recips = Pack(recipientsTo.ConvertAll(r => new MapiRecipDesc { recipClass = MAPI_TO, name = r, address = "SMTP:" + r }), out msg.recipCount);
                msg.files = Pack(attachments.ConvertAll(f => new MapiFileDesc { position = -1, path = f, name = Path.GetFileName(f) }), out msg.fileCount);
                int error = MAPISendMail(IntPtr.Zero, IntPtr.Zero, msg, MAPI_LOGON_UI | MAPI_DIALOG, 0);
                if (error != SUCCESS_SUCCESS && error != MAPI_USER_ABORT)
                    throw new InvalidOperationException("MAPISendMail failed with code " + error);
                return error;
            }
            finally
            {
                Free<MapiRecipDesc>(msg.recips, msg.recipCount);
                Free<MapiFileDesc>(msg.files, msg.fileCount);
            }
        }

        static IntPtr Pack<T>(List<T> items, out int count)
        {
            count = items.Count;
            if (count == 0) return IntPtr.Zero;
            int size = Marshal.SizeOf(typeof(T));
            IntPtr block = Marshal.AllocHGlobal(size * count);
            for (int i = 0; i < count; i++)
                Marshal.StructureToPtr(items[i], new IntPtr(block.ToInt64() + i * size), false);
            return block;
        }

        static void Free<T>(IntPtr block, int count)
        {
            if (block == IntPtr.Zero) return;
            int size = Marshal.SizeOf(typeof(T));
            for (int i = 0; i < count; i++)
                Marshal.DestroyStructure(new IntPtr(block.ToInt64() + i * size), typeof(T));
            Marshal.FreeHGlobal(block);
        }

        [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi)]
        static extern int MAPISendMail(IntPtr session, IntPtr hwnd, MapiMessage message, int flags, int reserved);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        class MapiMessage
        {
            public int reserved;
            public string subject;
            public string noteText;
            public string messageType;
            public string dateReceived;
            public string conversationID;
            public int flags;
            public IntPtr originator;
            public int recipCount;
            public IntPtr recips;
            public int fileCount;
            public IntPtr files;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        struct MapiFileDesc
        {
            public int reserved;
            public int flags;
            public int position;
            public string path;
            public string name;
            public IntPtr type;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        struct MapiRecipDesc
        {
            public int reserved;
            public int recipClass;
            public string name;
            public string address;
            public int eIDSize;
            public IntPtr entryID;
        }
    }
}
