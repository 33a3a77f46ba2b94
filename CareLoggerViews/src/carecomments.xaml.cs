/*
 * A comment-entry page edits text for either a carenotes object or an opts object, depending on
 * which constructor built it. Save rejects empty text. Otherwise it stores the text in opts.notes
 * when no carenotes was given, or passes it to carenotes.SaveComments, and then pops the page.
 * Cancel pops the page without saving. Button colours and the company label come from App.mp.
 */
using PCLCrypto;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Care_Logger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class carecomments : ContentPage
	{
        /// <summary>
        /// Each constructor sets one of these two fields and nulls the other, and Save_Tapped picks
        /// the save target by testing m_cn for null.
        /// </summary>
        carenotes m_cn;
        opts m_opt;

        public carecomments (carenotes cn)
		{
			InitializeComponent ();
            m_cn = cn;
            m_opt = null;

            BrandPage();

            // The navigation bar's back button is hidden, so the page's Save and Cancel buttons
            // are its exits.
            NavigationPage.SetHasBackButton(this, false);
        }
        public carecomments(opts opt)
        {
            InitializeComponent();
            m_cn = null;
            m_opt = opt;

            BrandPage();

            NavigationPage.SetHasBackButton(this, false);
        }

        public void BrandPage()
        {
            lblCompany.Text = App.mp.m_szName;

            // Color.FromHex turns the hex strings in App.mp into Colors.
            btnSave.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnSave.TextColor = Color.FromHex(App.mp.m_szTextColour);

            btnCancel.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnCancel.TextColor = Color.FromHex(App.mp.m_szTextColour);

        }
        private void Save_Tapped(object sender, EventArgs e)
        {
            // A null or zero-length comment shows an alert and returns, leaving the page open.
            if (tbComment.Text == null || tbComment.Text.Length == 0)
            {
                this.DisplayAlert("Comments", "You must enter a comment.", "Close");
                return;
            }

            if(m_cn == null)
            {
                m_opt.notes = tbComment.Text;
            } else
                m_cn.SaveComments(tbComment.Text);

            this.Navigation.PopAsync();
        }
        private void Cancel_Tapped(object sender, EventArgs e)
        {
            this.Navigation.PopAsync();

        }
    }

    [XamlCompilation(XamlCompilationOptions.Compile)]
    internal class NotesButton : Button
    {
        /// <summary>
        /// Links the button to the opts entry whose notes it concerns.
        /// </summary>
        public opts note;

        public NotesButton()
        {

        }
    }

}
