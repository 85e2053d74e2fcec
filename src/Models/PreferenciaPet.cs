/*
 * Care preferences for one pet, linked by PetId: accessory and its colour, perfume, bath period
 * and place, grooming period and notes.
 */
namespace QuabeRio.Models
{
    public class PreferenciaPet
    {
        public int PetId { get; set; }
        public string Acessorio { get; set; }
        public string CorAcessorio { get; set; }
        public string Perfume { get; set; }
        public string PeriodoBanho { get; set; }
        public string LocalBanho { get; set; }
        public string PeriodoTosa { get; set; }
        public string Observacao { get; set; }
    }
}
