namespace Ixvalin.WebApi {
    /// <summary>
    /// 包含基础的用户信息
    /// </summary>
    public class PublicUserData {
        /// <summary>
        /// 头像图片
        /// </summary>
        public string avatar;
        /// <summary>
        /// 用户名
        /// </summary>
        public string name;
        /// <summary>
        /// 用户ID
        /// </summary>
        public int uuid;
    }
}
