/*
 * Lists eight platform names; the plain Obsolete attribute makes any use a compiler warning, not
 * an error.
 */
namespace Ixvalin.ComponentModel
{
	[System.Obsolete]
	public enum AnalyticsPlatform
	{
		Sina,

		Tencent,

		QZone,

		QQ,

		WeChatContact,

		WeChatTimeline,

		Renren,

		Douban
	}
}
