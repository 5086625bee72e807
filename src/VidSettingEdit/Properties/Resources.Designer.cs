namespace VidSettingEdit.Properties
{
    internal class Resources
    {
        private static System.Resources.ResourceManager resourceMan;

        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new System.Resources.ResourceManager("VidSettingEdit.Properties.Resources", typeof(Resources).Assembly);
                }

                return resourceMan;
            }
        }

        internal static System.Drawing.Bitmap SaveCommnets
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("SaveCommnets"); }
        }
    }
}
