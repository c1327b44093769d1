/*
 * Dismisses the practise summary panel on tap and resets the practice displays, with two helpers
 * that zero alternating entries of MultiSeriesChartCollection.
 */
using AlohaKit.Models;
using CommunityToolkit.Maui.Views;
using cymeNo.Helper;
using cymeNo.Models;
using cymeNo.Platforms.Android;
using cymeNo.ViewModels;
using PitchDSP;
namespace cymeNo.Views
{
	public partial class ScorePage : ContentPage
    {
        private void gvPractiseSummaryTapped_Tapped(object sender, TappedEventArgs e)
        {
            // A tap during a running measure or score practise is ignored, so the summary stays
            // visible.
            if (isStartMeasurePractise || isStartScorePractise)
            {
                return;
            }

            ClearNoteBorder();
            // Displays are reset only when no mission item is set; otherwise they keep their
            // values.
            if (MissionItem == null)
            {
                if (IsBlindPractice)
                {
                    ClearBlindPracticeDoneValue();
                }
                else
                {
                    // Puts the follow gauge back to a range of 0 to 10.
                    linearGaugeFollowPractice.RangeEnd = 10;
                    linearGaugeFollowPractice.Value = 0;
                }
            }
            ShowPractiseTime(false);
            gvPractiseSummary.IsVisible = false;
            IsEnabledGridButton(true);
        }
        private void ClearBlindPracticeDoneValue()
        {
            // Repeats the caller's check, so a call from elsewhere does nothing outside blind
            // practice.
            if (IsBlindPractice)
            {
                // Zeroes odd indices 1 to 13; the collection needs at least 14 entries or indexing
                // throws.
                MultiSeriesChartCollection[1].Value = 0;
                MultiSeriesChartCollection[3].Value = 0;
                MultiSeriesChartCollection[5].Value = 0;
                MultiSeriesChartCollection[7].Value = 0;
                MultiSeriesChartCollection[9].Value = 0;
                MultiSeriesChartCollection[11].Value = 0;
                MultiSeriesChartCollection[13].Value = 0;
            }
        }

        private void ClearBlindPracticeNeedValue()
        {
            if (IsBlindPractice)
            {
                // Zeroes even indices 0 to 12 and leaves the odd entries untouched.
                MultiSeriesChartCollection[0].Value = 0;
                MultiSeriesChartCollection[2].Value = 0;
                MultiSeriesChartCollection[4].Value = 0;
                MultiSeriesChartCollection[6].Value = 0;
                MultiSeriesChartCollection[8].Value = 0;
                MultiSeriesChartCollection[10].Value = 0;
                MultiSeriesChartCollection[12].Value = 0;
            }
        }
    }
}
