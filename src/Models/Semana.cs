namespace QuabeRio.Models
{
    /// <summary>
    /// 1 marks a weekday served, 0 one not served; Periodo is the service's length in hours.
    /// </summary>
    public class Semana
    {
        public int Segunda { get; set; }
        public int Terca { get; set; }
        public int Quarta { get; set; }
        public int Quinta { get; set; }
        public int Sexta { get; set; }
        public int Sabado { get; set; }
        public int Domingo { get; set; }
        public int Periodo { get; set; }
    }
}
