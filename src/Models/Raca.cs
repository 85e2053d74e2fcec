namespace QuabeRio.Models
{
    /// <summary>
    /// A breed with one coat size has TamanhoPelo2 empty and Enquadramento2 = -1.
    /// </summary>
    public class Raca
    {
        public int Id { get; set; }
        public int TipoPet { get; set; }
        public string RacaNome { get; set; }
        public int Enquadramento { get; set; }
        public string TamanhoPelo2 { get; set; }
        public int Enquadramento2 { get; set; } = -1;
    }
}
