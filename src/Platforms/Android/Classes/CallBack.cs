/*
 * Implements Android's NFC reader-mode callback but ignores every discovered tag.
 */
using System;
using Android.Nfc;

namespace VirtualCard.Platforms.Android.Classes
{
    public class CallBack : Java.Lang.Object, NfcAdapter.IReaderCallback
    {
        /// <summary>
        /// The tag may be null, and the empty body reads nothing.
        /// </summary>
        public void OnTagDiscovered(Tag? tag)
        {
        }
    }
}
