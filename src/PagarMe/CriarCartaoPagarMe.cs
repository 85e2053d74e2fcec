using QuabeRio.Models;

namespace QuabeRio.PagarMe
{
    /// <summary>
    /// A new card as the card processor takes it, with the app's own details in dados.
    /// </summary>
    public class CriarCartaoPagarMe
    {
        public string card_number { get; set; }
        public string card_expiration_date { get; set; }
        public string card_cvv { get; set; }
        public string card_holder_name { get; set; }

        public CartaoPagarMe dados { get; set; }
    }
}
