namespace EjectVolumes.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Strings
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Strings()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("EjectVolumes.Properties.Strings", typeof(Strings).Assembly);
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        public static string aboutText
        {
            get
            {
                return ResourceManager.GetString("aboutText", resourceCulture);
            }
        }

        public static string connectedImagesCheckbox
        {
            get
            {
                return ResourceManager.GetString("connectedImagesCheckbox", resourceCulture);
            }
        }

        public static string connectedImagesDescription
        {
            get
            {
                return ResourceManager.GetString("connectedImagesDescription", resourceCulture);
            }
        }

        public static string description
        {
            get
            {
                return ResourceManager.GetString("description", resourceCulture);
            }
        }

        public static string externalVolumesCheckbox
        {
            get
            {
                return ResourceManager.GetString("externalVolumesCheckbox", resourceCulture);
            }
        }

        public static string externalVolumesDescription
        {
            get
            {
                return ResourceManager.GetString("externalVolumesDescription", resourceCulture);
            }
        }

        public static string failedMultipleNotificationText
        {
            get
            {
                return ResourceManager.GetString("failedMultipleNotificationText", resourceCulture);
            }
        }

        public static string failedNotificationText
        {
            get
            {
                return ResourceManager.GetString("failedNotificationText", resourceCulture);
            }
        }

        public static string keywords
        {
            get
            {
                return ResourceManager.GetString("keywords", resourceCulture);
            }
        }

        public static string nothingToEjectNotificationText
        {
            get
            {
                return ResourceManager.GetString("nothingToEjectNotificationText", resourceCulture);
            }
        }

        public static string succeedMultipleNotificationText
        {
            get
            {
                return ResourceManager.GetString("succeedMultipleNotificationText", resourceCulture);
            }
        }

        public static string succeedNotificationText
        {
            get
            {
                return ResourceManager.GetString("succeedNotificationText", resourceCulture);
            }
        }

        public static string toolName
        {
            get
            {
                return ResourceManager.GetString("toolName", resourceCulture);
            }
        }
    }
}
