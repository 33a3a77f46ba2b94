/*
 * Builds the Intervention page's view tree in code: a white vertical stack holding a caption
 * label, a vertical scroll view of form sections, and a button bar kept below the scroller. Each
 * form section is a one-row grid whose inner grid splits two equal columns, with a right-aligned
 * caption in column 0 and the input in column 1. Text inputs sit inside a black-backed pad whose
 * one-unit padding shows as a thin border. The static helpers set grid attached properties before
 * views are added, and the list tap and five button clicks are wired to the class's handlers.
 */
using System;
using System.Runtime.InteropServices.ComTypes;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Care_Logger.App;

namespace Care_Logger.Views
{
    public partial class Intervention : ContentPage
    {
        /// <summary>
        /// Each switch or input is held with the grid section and pad around it; all stay null
        /// until InitializeComponent runs.
        /// </summary>
        private StackLayout mainPanel1;
        private StackLayout mainPanel;
        private Grid Main;
        private Grid Main2;
        private Switch cbPhysicalIntervention;
        private Grid Main4a;
        private StackLayout Pad30;
        private Editor tbInterventionJustification;
        private Grid Main3;
        private ListView cbTechniquesEmployed;
        private Grid Main4;
        private StackLayout Pad31;
        private Editor tbInterventionDetails;
        private Grid Main5;
        private Switch cbNonPBMProcedure;
        private Grid Main6;
        private StackLayout Pad32;
        private Editor tbJustifyNonPBMProcedure;
        private Grid Main7;
        private StackLayout Pad33;
        private Editor tbContentofNonStandardIntervention;
        private Grid Main8;
        private Switch cbRestriction;
        private Grid Main9;
        private StackLayout Pad34;
        private Editor tbJustificationforRestriction;
        private Grid Main9a;
        private StackLayout Pad35;
        private Editor tbRestrictionDetails;
        private Grid Main8b;
        private Switch cbSeclusion;
        private Grid Main9ab;
        private StackLayout Pad35a;
        private Editor tbSeclusionDetails;
        private Grid Main12;
        private StackLayout Pad;
        private Entry tbRestraintDescription;
        private Grid Main10;
        private StackLayout Pad36;
        private Editor tbActionPoints;
        private Grid Main11;
        private StackLayout Pad37;
        private Editor tbRestrictionFutureAvoidance;
        private Grid MainButton;
        private Button btnComments;
        private Button btnSign;
        private Button btnFollowUp;
        private Button btnSave;
        private Button btnCancel;

        /// <summary>
        /// The order of the mainPanel.Children.Add calls is the on-screen top-to-bottom order of
        /// the sections.
        /// </summary>
        private void InitializeComponent()
        {
            Title = "Intervention";

            mainPanel1 = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                BackgroundColor = Color.White
            };

            var companyLabel = CreateLabel("Northwind Care Systems");
            Grid.SetColumn(companyLabel, 1);
            mainPanel1.Children.Add(companyLabel);

            var scroller = new ScrollView
            {
                Orientation = ScrollOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            mainPanel = new StackLayout { Orientation = StackOrientation.Vertical };

            // Introductory note
            Main = CreateSection(new GridLength(100));
            var introGrid = new Grid();
            introGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            introGrid.Children.Add(CreateLabel("If you answer yes to any question in this section you must give details", TextAlignment.Center));
            Main.Children.Add(introGrid);
            mainPanel.Children.Add(Main);

            cbPhysicalIntervention = new Switch();
            Main2 = CreateFieldSection(new GridLength(100), CreateLabel("Physical Intervention"), cbPhysicalIntervention);
            mainPanel.Children.Add(Main2);

            tbInterventionJustification = CreateEditor();
            Pad30 = CreatePad(tbInterventionJustification, 3, LayoutOptions.FillAndExpand);
            Main4a = CreateFieldSection(new GridLength(300), CreateLabel("Justification for Intervention"), Pad30);
            mainPanel.Children.Add(Main4a);

            cbTechniquesEmployed = new ListView { BackgroundColor = Color.White };
            cbTechniquesEmployed.ItemTapped += TechniquesEmployed_Tapped;
            var techniquesHolder = new ContentView
            {
                Padding = new Thickness(2),
                Content = cbTechniquesEmployed
            };
            Main3 = CreateFieldSection(new GridLength(300), CreateLabel("Techniques Employed"), techniquesHolder);
            mainPanel.Children.Add(Main3);

            tbInterventionDetails = CreateEditor();
            Pad31 = CreatePad(tbInterventionDetails, 3, LayoutOptions.FillAndExpand);
            Main4 = CreateFieldSection(new GridLength(300), CreateLabel("Details of intervention including who held which limb"), Pad31);
            mainPanel.Children.Add(Main4);

            cbNonPBMProcedure = new Switch();
            Main5 = CreateFieldSection(new GridLength(100), CreateLabel("Non-Studio 3 Procedure"), cbNonPBMProcedure);
            mainPanel.Children.Add(Main5);

            tbJustifyNonPBMProcedure = CreateEditor();
            Pad32 = CreatePad(tbJustifyNonPBMProcedure, 3, LayoutOptions.FillAndExpand);
            Main6 = CreateFieldSection(new GridLength(300), CreateLabel("Justification for Non-Studio 3 Procedure"), Pad32);
            mainPanel.Children.Add(Main6);

            tbContentofNonStandardIntervention = CreateEditor();
            Pad33 = CreatePad(tbContentofNonStandardIntervention, 3, LayoutOptions.FillAndExpand);
            Main7 = CreateFieldSection(new GridLength(300), CreateLabel("Describe Intervention"), Pad33);
            mainPanel.Children.Add(Main7);

            cbRestriction = new Switch();
            Main8 = CreateFieldSection(new GridLength(100), CreateLabel("Restriction"), cbRestriction);
            mainPanel.Children.Add(Main8);

            tbJustificationforRestriction = CreateEditor();
            Pad34 = CreatePad(tbJustificationforRestriction, 3, LayoutOptions.FillAndExpand);
            Main9 = CreateFieldSection(new GridLength(300), CreateLabel("Justification for Restriction"), Pad34);
            mainPanel.Children.Add(Main9);

            tbRestrictionDetails = CreateEditor();
            Pad35 = CreatePad(tbRestrictionDetails, 3, LayoutOptions.FillAndExpand);
            Main9a = CreateFieldSection(new GridLength(300), CreateLabel("Details of Restriction"), Pad35);
            mainPanel.Children.Add(Main9a);

            cbSeclusion = new Switch();
            Main8b = CreateFieldSection(new GridLength(100), CreateLabel("PRN Medication"), cbSeclusion);
            mainPanel.Children.Add(Main8b);

            tbSeclusionDetails = CreateEditor();
            Pad35a = CreatePad(tbSeclusionDetails, 3, LayoutOptions.FillAndExpand);
            Main9ab = CreateFieldSection(new GridLength(300), CreateLabel("Was it Effected?"), Pad35a);
            mainPanel.Children.Add(Main9ab);

            tbRestraintDescription = new Entry
            {
                TextColor = Color.Black,
                BackgroundColor = Color.White
            };
            Pad = CreatePad(tbRestraintDescription, 1, LayoutOptions.StartAndExpand);
            Main12 = CreateFieldSection(GridLength.Auto, CreateLabel("Duration of Restraint / Restriction / Seclusion (Seconds)"), Pad);
            mainPanel.Children.Add(Main12);

            tbActionPoints = CreateEditor();
            Pad36 = CreatePad(tbActionPoints, 3, LayoutOptions.FillAndExpand);
            Main10 = CreateFieldSection(new GridLength(300), CreateLabel("Action Points"), Pad36);
            mainPanel.Children.Add(Main10);

            var futureLabel = CreateLabel("What can be done to reduce such incidents in the future");
            futureLabel.TextColor = Color.Red;
            tbRestrictionFutureAvoidance = CreateEditor();
            Pad37 = CreatePad(tbRestrictionFutureAvoidance, 3, LayoutOptions.FillAndExpand);
            Main11 = CreateFieldSection(new GridLength(300), futureLabel, Pad37);
            mainPanel.Children.Add(Main11);

            scroller.Content = mainPanel;
            mainPanel1.Children.Add(scroller);

            // Button bar
            MainButton = CreateSection(GridLength.Auto);
            var buttonGrid = new Grid();
            for (int column = 0; column < 5; column++)
            {
                buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            }

            btnComments = CreateButton("Witness Comments", 0, Comments_Tapped);
            btnSign = CreateButton("Sign", 1, Sign_Tapped);
            btnFollowUp = CreateButton("Follow Up", 2, FollowUp_Tapped);
            btnSave = CreateButton("Save", 3, Save_Tapped);
            btnCancel = CreateButton("Cancel", 4, Cancel_Tapped);

            buttonGrid.Children.Add(btnComments);
            buttonGrid.Children.Add(btnSign);
            buttonGrid.Children.Add(btnFollowUp);
            buttonGrid.Children.Add(btnSave);
            buttonGrid.Children.Add(btnCancel);
            MainButton.Children.Add(buttonGrid);
            mainPanel1.Children.Add(MainButton);

            Content = mainPanel1;
        }

        private static Grid CreateSection(GridLength height)
        {
            // The row height fixes the section's height: 100 for switch rows, 300 for multi-line
            // text rows, Auto for the one-line duration entry.
            var grid = new Grid { BackgroundColor = Color.White };
            grid.RowDefinitions.Add(new RowDefinition { Height = height });
            return grid;
        }

        /// <summary>
        /// The caption needs no placement here because CreateLabel already puts it in row 0, column
        /// 0; two star columns give each side half the width.
        /// </summary>
        private static Grid CreateFieldSection(GridLength height, Label caption, View field)
        {
            var section = CreateSection(height);

            var inner = new Grid();
            inner.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            inner.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            Grid.SetRow(field, 0);
            Grid.SetColumn(field, 1);

            inner.Children.Add(caption);
            inner.Children.Add(field);
            section.Children.Add(inner);
            return section;
        }

        /// <summary>
        /// The End default right-aligns captions so they sit next to their field; the intro note
        /// passes Center instead.
        /// </summary>
        private static Label CreateLabel(string text, TextAlignment alignment = TextAlignment.End)
        {
            var label = new Label
            {
                TextColor = Color.Black,
                Text = text,
                FontSize = 20,
                HorizontalTextAlignment = alignment
            };
            Grid.SetRow(label, 0);
            Grid.SetColumn(label, 0);
            return label;
        }

        private static Editor CreateEditor()
        {
            return new Editor
            {
                TextColor = Color.Black,
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
        }

        private static StackLayout CreatePad(View input, int rowSpan, LayoutOptions verticalOptions)
        {
            // The black background shows only through the one-unit padding, drawing a frame around
            // the white input.
            var pad = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                BackgroundColor = Color.Black,
                Padding = new Thickness(1),
                VerticalOptions = verticalOptions
            };
            // Editors get a span of 3 and the duration entry a span of 1.
            Grid.SetRowSpan(pad, rowSpan);
            pad.Children.Add(input);
            return pad;
        }

        private static Button CreateButton(string text, int column, EventHandler clicked)
        {
            var button = new Button
            {
                Text = text,
                BorderColor = Color.Black,
                BackgroundColor = Color.FromHex("#003573"),
                TextColor = Color.White
            };
            // The handler is subscribed once per button, and the column index (0 to 4) places it
            // in the bar's five equal columns.
            button.Clicked += clicked;
            Grid.SetRow(button, 0);
            Grid.SetColumn(button, column);
            return button;
        }
    }
}
