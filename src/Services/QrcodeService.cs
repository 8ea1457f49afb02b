using VirtualCard.Helpers;

namespace VirtualCard.Services
{
    public static class QrcodeService
    {
        /// <summary>
        /// Text of the QR code that identifies the logged-in user's card at a clock: the card id and the moment
        /// it was made, so each renewal gives a new code.
        /// </summary>
        public static string GenerateQrCode()
        {
            return $"{Settings.UserModel.IdCard};{DateTime.UtcNow:yyyyMMddHHmmssfff}";
        }
    }
}
