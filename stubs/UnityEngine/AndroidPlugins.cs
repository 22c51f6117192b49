// Stands in for the Java side of the two Android plug-ins whose answers the app waits for: the
// permission manager (the user has granted the permission) and the image picker's camera (the
// picture is the file that the host's `give` names; the plug-in keeps it in the app's files and
// sends its path to the callback method by name, as UnitySendMessage does).
using System.IO;
using StandIn;

namespace UnityEngine
{
    static class AndroidPlugins
    {
        internal static object Answer(string className, string methodName)
        {
            if (className == "net.sanukin.PermissionManager" && methodName == "hasPermission")
                return true;
            if (className == "com.venninteractive.vennimagepicker.Koi.instance" && methodName == "launchCamera")
                Device.Ask("camera picture", TakePicture);
            return null;
        }

        static void TakePicture(string file)
        {
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
                return;
            string name = Path.GetFileName(file);
            File.Copy(file, Path.Combine(Application.persistentDataPath, name), true);
            foreach (MonoBehaviour receiver in Object.FindObjectsOfType<MonoBehaviour>())
                StandIn.Engine.Call(receiver, "BelmelorNativeCameraCallBack", new object[] { "/my_images/" + name });
        }
    }
}
