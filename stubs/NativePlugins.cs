// Stand-in for VoxelBusters Native Plugins (the device's share sheet): prints what would be shared and
// reports the sheet closed.
using UnityEngine;

namespace VoxelBusters.NativePlugins {
    public enum eShareResult {
        CLOSED
    }

    public class ShareSheet {
        public string Text { get; set; }
    }

    public class Sharing {
        public delegate void SharingCompletion(eShareResult result);

        public void ShowView(ShareSheet sheet, SharingCompletion onCompletion) {
            Debug.Log("Share sheet: " + sheet.Text);
            if (onCompletion != null)
                onCompletion(eShareResult.CLOSED);
        }
    }

    public static class NPBinding {
        public static readonly Sharing Sharing = new Sharing();
    }
}
