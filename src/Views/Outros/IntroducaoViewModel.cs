/*
 * Builds the fixed pages of an introduction view, three images followed by a CustomScreen, and
 * exposes them as a bindable collection that raises PropertyChanged when replaced.
 */
using QuabeRio.Components;

using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using Xamarin.Forms;

namespace QuabeRio.Views.Outros {
    public class IntroducaoViewModel : INotifyPropertyChanged {
        public event PropertyChangedEventHandler PropertyChanged;

        public IntroducaoViewModel() {
            // Insertion order is display order; AspectFit scales each image to fit without
            // cropping.
            MyItemsSource = new ObservableCollection<View>() {
                    new Image {
                        Source = "Introducao01.png",
                        Aspect = Aspect.AspectFit,
                    },
                    new Image {
                        Source = "Introducao02.png",
                        Aspect = Aspect.AspectFit,
                    },
                    new Image {
                        Source = "Introducao03.png",
                        Aspect = Aspect.AspectFit,
                    },
                    new CustomScreen()
                };

            // The action is empty, so executing this command has no effect.
            this.MyCommand = new Command(() => { });
        }

        private ObservableCollection<View> _myItemsSource;
        public ObservableCollection<View> MyItemsSource {
            get => _myItemsSource;
            // Only replacing the whole collection notifies here; edits to its items raise
            // ObservableCollection's own CollectionChanged instead.
            set {
                _myItemsSource = value;
                OnPropertyChanged();
            }
        }

        public Command MyCommand { get; protected set; }

        /// <summary>
        /// CallerMemberName supplies the caller's name, so the setter above reports
        /// "MyItemsSource".
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
