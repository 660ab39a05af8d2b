using UnityEngine;
using UnityEngine.UI;

#if ENABLE_STEAMWORKS
using Steamworks;
#endif

public class FileListItem : ListItem {
}
