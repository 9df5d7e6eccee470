/// <summary>
/// Eight values: numbered pairs 1 and 2 for four base names.
/// </summary>
public enum 選択画面
{
    カード1,
    カード2,
    ルーレット1,
    ルーレット2,
    選択1,
    選択2,
    情報1,
    情報2
}
