using System;

namespace Ixvalin.WebApi {
    /// <summary>
    /// 用户信息，包含邮件地址和验证令牌
    /// </summary>
    public sealed class PrivateUserData : PublicUserData {
        /// <summary>
        /// 邮件地址
        /// </summary>
        public string email;
        /// <summary>
        /// 验证密钥的终止时间
        /// </summary>
        public DateTime expiration;
        /// <summary>
        /// 验证密钥
        /// </summary>
        public string token;
    }
}
