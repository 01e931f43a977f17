/// <summary>
/// Windowの配置に関する設定ファイルのデータ操作を行うクラスのインターフェース
/// </summary>
public interface IWindowSettings
{
    #region プロパティ

    /// <summary>
    /// Windowの配置に関する情報プロパティ
    /// </summary>
    WINDOWPLACEMENT? Placement { get; set; }

    #endregion

    #region メソッド

    /// <summary>
    /// 配置に関する情報をファイルからロードするメソッド
    /// </summary>
    void Reload();

    /// <summary>
    /// 配置に関する情報をファイルへ保存するメソッド
    /// </summary>
    void Save();

    #endregion

}
