/*
 * Holds a settable array of origin strings; null until assigned.
 */
namespace Syretec.PaD.WebAppR.Options {
    public class CorsOptions {
        public string[] Origins { get; set; }
    }
}
