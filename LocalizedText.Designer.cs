/// <summary>
///   ローカライズされた文字列などを検索するための、厳密に型指定されたリソース クラスです。
/// </summary>
// このクラスは StronglyTypedResourceBuilder により自動生成されました
// クラスのメンバーを追加または削除する必要がある場合は、.ResX ファイルを編集して、
// /str オプションと共に System.Resources.Tools.StronglyTypedResourceBuilder
// クラスを再実行してください (C# の場合は /str:cs)。
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
internal sealed class LocalizedText {
    
    private static global::System.Resources.ResourceManager resourceMan;
    
    private static global::System.Globalization.CultureInfo resourceCulture;
    
    internal LocalizedText() {
    }
    
    /// <summary>
    ///   このクラスで使用されているキャッシュされた ResourceManager のインスタンスを
    ///   返します。
    /// </summary>
    internal static global::System.Resources.ResourceManager GetResourceManager() {
        if (object.ReferenceEquals(resourceMan, null)) {
            global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("BariBariRacing3.bbrres", typeof(LocalizedText).Assembly);
            resourceMan = temp;
        }
        return resourceMan;
    }
    
    /// <summary>
    ///   厳密に型指定されたこのリソース クラスを使用して、すべての資産に関して、
    ///   現在のスレッドの CurrentUICulture プロパティをオーバーライドします。
    /// </summary>
    internal static global::System.Globalization.CultureInfo GetResourceCulture() {
        return resourceCulture;
    }
    
    internal static void SetResourceCulture(global::System.Globalization.CultureInfo value) {
        resourceCulture = value;
    }
}
