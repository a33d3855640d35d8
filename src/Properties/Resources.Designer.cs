namespace Paint.Properties {
    /// <summary>
    ///   強類型資源類別，用於查詢當地語系化字串等等。
    /// </summary>
    // 這個類別是自動利用 StronglyTypedResourceBuilder
    // 類別透過類似 ResGen 或 Visual Studio 的工具來建立。
    // 若要加入或移除成員，請編輯您的 .ResX 檔，然後重新執行 ResGen
    // (利用 /str 選項)，或重建您的 VS 專案。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   傳回這個類別所使用的快取的 ResourceManager 執行個體。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Paint.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   覆寫這個類別之目前執行緒的 CurrentUICulture 屬性，對
        ///   所有的資源查閱執行都會以這個 CultureInfo 繫結。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   查詢 System.Drawing.Bitmap 類型的當地語系化資源。
        /// </summary>
        internal static System.Drawing.Bitmap background {
            get {
                object obj = ResourceManager.GetObject("background", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查詢 System.Drawing.Icon 類型的當地語系化資源。
        /// </summary>
        internal static System.Drawing.Icon UI {
            get {
                object obj = ResourceManager.GetObject("UI", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        /// <summary>
        ///   查詢 System.Drawing.Bitmap 類型的當地語系化資源。
        /// </summary>
        internal static System.Drawing.Bitmap watermark {
            get {
                object obj = ResourceManager.GetObject("watermark", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查詢 System.Drawing.Bitmap 類型的當地語系化資源。
        /// </summary>
        internal static System.Drawing.Bitmap tips {
            get {
                object obj = ResourceManager.GetObject("tips", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查詢 System.Drawing.Bitmap 類型的當地語系化資源。
        /// </summary>
        internal static System.Drawing.Bitmap tips_close {
            get {
                object obj = ResourceManager.GetObject("tips_close", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查詢 System.Drawing.Bitmap 類型的當地語系化資源。
        /// </summary>
        internal static System.Drawing.Bitmap tips_english {
            get {
                object obj = ResourceManager.GetObject("tips_english", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查詢 System.Drawing.Bitmap 類型的當地語系化資源。
        /// </summary>
        internal static System.Drawing.Bitmap tips_info {
            get {
                object obj = ResourceManager.GetObject("tips_info", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查詢 System.Drawing.Bitmap 類型的當地語系化資源。
        /// </summary>
        internal static System.Drawing.Bitmap tips_japan {
            get {
                object obj = ResourceManager.GetObject("tips_japan", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   查詢 System.Drawing.Bitmap 類型的當地語系化資源。
        /// </summary>
        internal static System.Drawing.Bitmap tips_traditional {
            get {
                object obj = ResourceManager.GetObject("tips_traditional", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
