/*
 * Chooses the publication texts for the loading screen from AppId and, for some apps, MiniGameId,
 * and writes them into LoadingUI's static strings.
 */
using Assets.ui;

/// <summary>
/// 初始化游戏ID.
/// </summary>
public class InitMiniGame
{
	public static int AppId = 0;
	public static int MiniGameId = 0;
	public static string MiniGameName = string.Empty;

	public static void Init()
	{
		// AppId 0, or any value not listed, leaves the texts unchanged. AppId 1 sets only the left
		// text. AppIds 2 and 3 set both texts for MiniGameId 983 and clear both for any other id.
		switch (AppId)
		{
			case 0:
				break;
			case 1:
				{
                    LoadingUI.mStrBanHaoLeft = "出版服务单位:示例软件工作室\r\n著作权人:示例软件工作室\r\n软著证件号:2018SR038317\r\n出版物号:ISBN 978-7-498-05126-4\r\n审批文号:新广出审[2018]1795号";
				}
				break;
			case 2:
			case 3:
                switch (MiniGameId)
                {
                    case 983:
                        LoadingUI.mStrBanHaoLeft = "出版服务单位:示例软件工作室\n著作权人:示例软件工作室\n软著证件号:2016SR237284";
                        LoadingUI.mStrBanHaoRight = "出版物号:ISBN 978-7-7979-3480-0       \r\n审批文号:新广出审[2016]4909号";
                        break;
                    default:
                        LoadingUI.mStrBanHaoLeft = string.Empty;
                        LoadingUI.mStrBanHaoRight = string.Empty;
                        break;
                }
                break;
		}
	}
}
