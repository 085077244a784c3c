/*
 * Groups Android resource ID constants by resource kind; each nested class calls the runtime's
 * ResourceIdManager to update ID values when its type is initialized.
 */
namespace PelsaLor.Droid {
    public partial class Resource {
        public partial class Style {

            static Style() {
                Android.Runtime.ResourceIdManager.UpdateIdValues();
            }

            /// <summary>
            /// The private constructor keeps code outside Resource from creating instances.
            /// </summary>
            private Style() {
            }
        }
        public class Xml {
            // aapt resource value: 0x7f080000
            public const int xamarin_essentials_fileprovider_file_paths = 2131230720;

            static Xml() {
                Android.Runtime.ResourceIdManager.UpdateIdValues();
            }

            private Xml() {
            }
        }
    }
}
