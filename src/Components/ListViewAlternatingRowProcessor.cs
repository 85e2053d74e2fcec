using System;
using Xamarin.Forms;

namespace QuabeRio.Components
{
    public class ListViewAlternatingRowProcessor
    {
        public static ListViewAlternatingRowProcessor GetDefault()
        {
            var gray = Color.FromHex("#EEEEEE");
            var blue = Color.FromHex("#E1F0FD");
            var selectedBlue = Color.FromHex("#92C7F8");
            return new ListViewAlternatingRowProcessor(gray, blue, selectedBlue);
        }

        #region instance level members

        /// <summary>
        /// For a cell in a ListView it is set from the cell's row index, so the stripe pattern
        /// follows the row and not the order the cells are passed in. A cell outside a list
        /// takes the next colour in call order.
        /// </summary>
        bool isEvenRow;
        Color evenRowColor;
        Color oddRowColor;
        Color tappedColor;
        ViewCell previouslyTappedCell;
        Color? previouslyTappedCellNaturalBackColor;

        public ListViewAlternatingRowProcessor(Color evenRowColor, Color oddRowColor, Color tappedColor)
        {
            this.evenRowColor = evenRowColor;
            this.oddRowColor = oddRowColor;
            this.tappedColor = tappedColor;
        }

        public void SetBackColor(object viewCellSender)
        {
            var cell = (ViewCell)viewCellSender;

            Color cellColor = oddRowColor;

            // Adds the handler each time; a cell passed in twice gets it twice.
            cell.Tapped += ViewCell_Tapped;

            // In a list, the first row (index 0) gets the odd colour, the second the even colour,
            // and so on.
            var linhas = (cell.Parent as ListView)?.ItemsSource as System.Collections.IList;
            if (linhas != null)
                isEvenRow = linhas.IndexOf(cell.BindingContext) % 2 == 1;

            if (isEvenRow)
            {
                cellColor = evenRowColor;
            }

            // First call yields the odd colour, second the even colour, and so on.
            isEvenRow = !isEvenRow;

            if (cell.View != null)
            {
                cell.View.BackgroundColor = cellColor;
            }
        }

        private void ViewCell_Tapped(object sender, EventArgs e)
        {
            var currentlyTappedCell = (ViewCell)sender;

            // The stored colour is cleared by nothing, so after the first tap with a view, every
            // later tap restores the last tapped cell.
            if (previouslyTappedCellNaturalBackColor != null)
            {
                previouslyTappedCell.View.BackgroundColor 
                    = (Color)previouslyTappedCellNaturalBackColor;
            }

            if (currentlyTappedCell.View != null)
            {
                // Captured before highlighting, so the restore brings back the stripe colour
                // rather than the tap colour.
                previouslyTappedCellNaturalBackColor = currentlyTappedCell.View.BackgroundColor;
                currentlyTappedCell.View.BackgroundColor = tappedColor;
                previouslyTappedCell = currentlyTappedCell;
            }
        }

        #endregion
    }
}
