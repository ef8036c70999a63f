using System;

namespace Ixvalin.WebApi {
    /// <summary>
    /// 书签信息
    /// </summary>
    public sealed class BookmarkData {
        /// <summary>
        /// 书签ID
        /// </summary>
        public int buid;
        /// <summary>
        /// 时间
        /// </summary>
        public DateTime date;
        /// <summary>
        /// 原创ID
        /// </summary>
        public int iuid;
        /// <summary>
        /// 附带信息
        /// </summary>
        public string meta;
        /// <summary>
        /// 原创名
        /// </summary>
        public string name;
        /// <summary>
        /// 预览图
        /// </summary>
        public string thumb;
    }
}
