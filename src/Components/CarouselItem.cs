/*
 * Plain data holder for one carousel entry: title, detail text and image string.
 */
namespace QuabeRio.Components
{
    public class CarouselItem
    {
        public string Titulo { get; set; }
        public string Detalhe { get; set; }
        public string Imagem { get; set; }
    }
}
