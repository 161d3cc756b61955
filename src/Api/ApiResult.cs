/*
 * Holds the outcome of one send and renders it as text. HttpStatus is 0 when no HTTP answer
 * arrived, and Kayitli, CariAdi and Yonlendirildi are filled only on Success. Describe gives short
 * user-facing text; DescribeDetail gives the kind, status and server message.
 */
namespace mirazo.Api
{
    internal enum ApiResultKind
    {
        Success,
        Rejected,
        Unauthorized,
        InvalidInput,
        Transient,
        NoKey,
        Expired
    }

    internal sealed class ApiResult
    {
        public ApiResultKind Kind { get; set; }
        public int HttpStatus { get; set; }
        public string Message { get; set; }
        public bool Kayitli { get; set; }
        public string CariAdi { get; set; }
        public bool Yonlendirildi { get; set; }

        /// <summary>
        /// Only Transient results are retried by the dispatcher; every other kind ends after one
        /// attempt.
        /// </summary>
        public bool IsRetryable { get { return Kind == ApiResultKind.Transient; } }

        public static ApiResult Of(ApiResultKind kind, int httpStatus, string message)
        {
            return new ApiResult { Kind = kind, HttpStatus = httpStatus, Message = message };
        }

        public const string GenericError = "Hata verdi";

        /// <summary>
        /// Every kind except Success and NoKey collapses to the same generic text, so details
        /// appear only through DescribeDetail.
        /// </summary>
        public string Describe()
        {
            switch (Kind)
            {
                case ApiResultKind.Success:
                    return DescribeSuccess();
                case ApiResultKind.NoKey:
                    return "API anahtarı kayıtlı değil";
                default:
                    return GenericError;
            }
        }

        public string DescribeDetail()
        {
            // Example: Unauthorized with status 401 and message "bad" gives "Unauthorized [HTTP
            // 401]: " followed by the invalid-key text and "bad". A network failure has status 0
            // and gets no bracket.
            string status = HttpStatus > 0 ? " [HTTP " + HttpStatus + "]" : string.Empty;
            return Kind + status + ": " + DescribeTechnical();
        }

        private string DescribeSuccess()
        {
            // A registered number with no name falls back to a generic registered label. A false
            // Yonlendirildi appends a suffix.
            string who = Kayitli
                ? (string.IsNullOrEmpty(CariAdi) ? "Kayıtlı cari" : CariAdi)
                : "Kayıtsız numara";
            return Yonlendirildi ? who : who + " (ekrana iletilemedi)";
        }

        private string DescribeTechnical()
        {
            switch (Kind)
            {
                case ApiResultKind.Success:
                    return DescribeSuccess();
                case ApiResultKind.Unauthorized:
                    return "Anahtar geçersiz: " + Message;
                case ApiResultKind.InvalidInput:
                    return "Geçersiz numara: " + Message;
                case ApiResultKind.NoKey:
                    return "API anahtarı kayıtlı değil";
                case ApiResultKind.Expired:
                    return "Zaman aşımı, gönderilmedi";
                case ApiResultKind.Transient:
                    return "Bağlantı hatası: " + Message;
                // Rejected lands here, with the server message appended.
                default:
                    return "Reddedildi: " + Message;
            }
        }
    }
}
