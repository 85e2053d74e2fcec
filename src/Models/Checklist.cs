/*
 * Holds a checklist item's title and accepted flag, raising PropertyChanged after each assignment
 * so listeners such as data bindings can refresh.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace QuabeRio.Models
{
    public class Checklist : INotifyPropertyChanged
    {
        private string titulo;
        private bool aceito;
        

        public string Titulo
        {
            get { return titulo; }
            // The event fires on every set, even when the new value equals the current one.
            set { titulo = value; OnPropertyChanged(nameof(Titulo)); }
        }

        public bool Aceito
        {
            get { return aceito; }
            set { aceito = value; OnPropertyChanged(nameof(Aceito)); }
        }

        public event PropertyChangedEventHandler PropertyChanged;


        private void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
