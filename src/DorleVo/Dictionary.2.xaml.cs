/*
 * A WPF dictionary page that loads every distinct written form from the database through
 * WordContext, lists them, filters them as the user types and renders a chosen word's senses,
 * definitions and examples as rich text, with the search text highlighted. Page_Loaded must create
 * Context and fill Lexicalentries before search or show_definition can run. Typing drives a
 * debounce that shares the timer field: first a page of 20 matches, then the rest appended.
 * showingWord, the word on screen, is read by the bookmark, history, font-size and feedback
 * handlers, and oldWord is a back stack for words opened from a text selection. The feedback form
 * posts its fields as JSON.
 */
using DorleVo.Helper;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Runtime.InteropServices;
using System.Windows.Markup;
using System.Collections.ObjectModel;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Media.Animation;
using System.Net;
using System.IO;
using System.Dynamic;

namespace DorleVo
{
    /// <summary>
    /// Interaction logic for Dictionary.xaml
    /// </summary>
    public partial class Dictionary : Page, IComponentConnector
    {
        #region Global Variable Declaration
        /// <summary>
        /// Created in Page_Loaded on a worker thread, then used on the UI thread by search and
        /// show_definition. It stays null until that load has run, so neither of them may be called
        /// earlier.
        /// </summary>
        WordContext Context;
        /// <summary>
        /// Collection bound to listWord. search clears it and appends to it in place, so each place
        /// that swaps in a new instance also reassigns listWord.ItemsSource; without that, later
        /// in-place edits would not reach the list.
        /// </summary>
        private ObservableCollection<string> wordsItemsSourse;
        /// <summary>
        /// Distinct written forms as loaded in Page_Loaded. They are the full list shown for an
        /// empty search and the source of the total count. They are also the lookup that decides
        /// whether a typed or selected string is a known word.
        /// </summary>
        List<string> Lexicalentries;
        /// <summary>
        /// Back stack of words left through the selection option, newest at the end.
        /// OldWord_CollectionChanged ties btBackWord's enabled state to whether it has entries, and
        /// picking a word in listWord clears it.
        /// </summary>
        private ObservableCollection<string> oldWord;
        /// <summary>
        /// True from the start of send until its result is known. While it is set, openContact and
        /// btFeedback_Click only reopen the panel and leave the form's contents as they are.
        /// </summary>
        private bool isSending;
        /// <summary>
        /// Set while the pointer is over the selection option panel, so txtdefinition_LostFocus
        /// keeps the selection that a click on that panel is about to use.
        /// </summary>
        private bool isSelectOptionHover;
        /// <summary>
        /// Whether the open storyboard has run with no close after it. It keeps the open animation
        /// from restarting on every selection change.
        /// </summary>
        private bool isShowingSelectOption;
        /// <summary>
        /// Milliseconds left in the search debounce window. The UI thread writes it and
        /// delayBeforeRest's worker loop decrements it; at or below 0 no countdown is active.
        /// </summary>
        int timer;
        /// <summary>
        /// Font-size step from 0 to 9, loaded from settings and saved back to them. show_definition
        /// doubles it and adds the result to each base size.
        /// </summary>
        int sizeIndex;
        /// <summary>
        /// Page last created for the more-menu frame. Position 6 leaves it unchanged.
        /// </summary>
        private Page newPage;
        /// <summary>
        /// Recently shown words kept in a file. show_definition moves a word that is already
        /// present to the front instead of adding it a second time.
        /// </summary>
        private StringListFile histories;
        /// <summary>
        /// Bookmarked words kept in a file. The bookmark button's checked state mirrors whether
        /// showingWord is in it.
        /// </summary>
        private StringListFile remembers;
        /// <summary>
        /// selectedWord is the current definition selection with line breaks removed and the ends
        /// trimmed, used for lookup. selectedText is the raw selection, kept for copying.
        /// </summary>
        private string selectedWord = "";
        private string selectedText = "";
        /// <summary>
        /// Word currently rendered in txtdefinition; the not-found case sets it to empty. The
        /// bookmark, font-size and report handlers act on it.
        /// </summary>
        private string showingWord = "";
        #endregion

        //------------------------------------------------------------------------------------------------------------------------
        #region Page Initialization
        public Dictionary()
        {
            // The history and bookmark files are opened here, before any word is shown, because
            // show_definition reads both on its first call.
            InitializeComponent();
            wordsItemsSourse = new ObservableCollection<string>();
            Lexicalentries = new List<string>();
            oldWord = new ObservableCollection<string>();
            histories = new StringListFile("history.dat", '$', 30);
            remembers = new StringListFile("remember.dat", '$', 100);
        }

        #region Page In LoadedEvent
        private async void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The query and the filling of Lexicalentries run off the UI thread. The await resumes
            // on the UI thread, where the controls below are touched.
            await Task.Run(async () => {
                Context = new WordContext();
                var lexicalentries = await Context.Lexicalentry.ToListAsync();
                // Loaded comes again when the page re-enters the visual tree; the list is refilled.
                Lexicalentries.Clear();
                string currentWord = "";
                // A form is added only when it differs from the row just before it, so repeats in
                // adjacent rows collapse. Example: rows a, a, b give [a, b].
                foreach (var lexi in lexicalentries)
                {
                    if (currentWord != lexi.writtenForm)
                    {
                        Lexicalentries.Add(lexi.writtenForm);
                        currentWord = lexi.writtenForm;
                    }
                }
            });
            // Selecting the search entry runs listMenu_SelectionChanged when the index actually
            // changes. With an empty search box, its case 0 fills listWord from Lexicalentries,
            // which is why this line follows the load.
            listMenu.SelectedIndex = 0;
            listMenu.UpdateLayout();
            if (listWord.Items.Count > 0)
            {
                // The total is appended as a run after the text from the markup. Checking for that
                // run's leading text keeps a later Loaded event from appending it a second time.
                if (!txtTotal.Text.Contains("៖ "))
                {
                    Run run = new Run();
                    run.Text = "៖ " + toKhmerNumber(Lexicalentries.Count) + " ពាក្យ";
                    txtTotal.Inlines.Add(run);
                }
                sizeIndex = DorleVo.Properties.Settings.Default.fontSizeIndex;
                // The first word is shown at the saved font size without being recorded in
                // history.
                show_definition(listWord.Items[0].ToString(), false, sizeIndex);
                // A button at an end of the 0 to 9 range starts disabled and dimmed; the size
                // handlers re-enable it.
                if(sizeIndex == 0)
                {
                    btSizeDecrease.IsEnabled = false;
                    btSizeDecrease.Opacity = 0.5;
                }
                else if(sizeIndex == 9)
                {
                    btSizeIncrease.IsEnabled = false;
                    btSizeIncrease.Opacity = 0.5;
                }
            }
            txtSearch.Focus();
            txtSearch.SelectionStart = txtSearch.Text.Length;
            this.NavigationService.Navigating += NavigationService_Navigating;
        }

        private void NavigationService_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // Only back navigation is cancelled, so the page cannot be left by going back;
            // forward, new and refresh navigations pass.
            if (e.NavigationMode == NavigationMode.Back)
            {
                e.Cancel = true;
            }
        }

        
        #endregion

        #endregion

        //------------------------------------------------------------------------------------------------------------------------
        #region Event Handilng
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Three width bands. Below 1000 the menu collapses to 42 pixels; below 1400 the word
            // list is 290 and the menu 260; wider than that, the word list grows to 310. Example:
            // a width of 1200 gives 290 and 260.
            if (e.NewSize.Width < 1000)
            {
                cMenu.Width = new GridLength(42, GridUnitType.Pixel);
                cWords.Width = new GridLength(290, GridUnitType.Pixel);
            }
            else if (e.NewSize.Width < 1400)
            {
                cWords.Width = new GridLength(290, GridUnitType.Pixel);
                cMenu.Width = new GridLength(260, GridUnitType.Pixel);
            }
            else
            {
                cWords.Width = new GridLength(310, GridUnitType.Pixel);
                cMenu.Width = new GridLength(260, GridUnitType.Pixel);
            }
            // Detached first, so the handler is attached once however often the size changes.
            this.oldWord.CollectionChanged -= OldWord_CollectionChanged;
            this.oldWord.CollectionChanged += OldWord_CollectionChanged;
        }

        private void OldWord_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (oldWord.Count == 0)
            {
                btBackWord.IsEnabled = false;
            }
            else
            {
                btBackWord.IsEnabled = true;
            }
        }

        private void listMenu_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = sender as ListBox;
            int i = item.SelectedIndex;
            // Menu positions: 0 is search, 1 bookmarks, 2 history and 3 the more menu. Each case
            // sets the search row height, which blocks are visible and what listWord shows.
            switch(i)
            {
                case 0:
                    cSearchBlock.Height = new GridLength(40, GridUnitType.Pixel);
                    this.searchBlock.Visibility = Visibility.Visible;
                    listMoreMenu.Visibility = Visibility.Hidden;
                    definitionBlock.Visibility = Visibility.Visible;
                    txtSearch.Focus();
                    messageEmpty.Visibility = Visibility.Hidden;
                    // Setting the text to empty and back raises TextChanged, which restarts the
                    // debounced search for the kept text instead of leaving the previous list on
                    // screen.
                    if (txtSearch.Text.Length > 0)
                    {
                        wordsItemsSourse.Clear();
                        string text = txtSearch.Text;
                        txtSearch.Text = "";
                        txtSearch.Text = text;
                        txtSearch.SelectionStart = txtSearch.Text.Length;
                    }
                    else
                    {
                        if (Lexicalentries.Count == 0)
                        {
                            if(txtSearch.Text.Length > 0)
                            {
                                messageEmpty.Text = "កម្មវិធីពុំអាចស្វែងរកឃើញនូវពាក្យនេះទេ";
                            }
                            else
                            {
                                messageEmpty.Text = "បញ្ជីទទេ";
                            }
                            messageEmpty.Visibility = Visibility.Visible;
                            wordsItemsSourse.Clear();
                        }
                        else
                        {
                            // A new collection is built and bound, so later in-place edits to the
                            // list never touch Lexicalentries.
                            listWord.ItemsSource = wordsItemsSourse = new ObservableCollection<string>(Lexicalentries);
                        }
                    }
                    return;
                case 2:
                    cSearchBlock.Height = new GridLength(0, GridUnitType.Pixel);
                    this.listMoreMenu.Visibility = Visibility.Hidden;
                    definitionBlock.Visibility = Visibility.Visible;
                    // An empty history shows the empty message and clears whatever collection is
                    // bound. Otherwise the stored words are copied into a fresh collection and the
                    // first one is selected, which shows its definition through
                    // listWord_SelectionChanged.
                    if (histories.Count == 0)
                    {
                        this.messageEmpty.Text = "បញ្ជីទទេ";
                        this.messageEmpty.Visibility = Visibility.Visible;
                        this.wordsItemsSourse.Clear();
                    }
                    else
                    {
                        this.messageEmpty.Visibility = Visibility.Hidden;
                        var items = (List<string>)histories;
                        this.listWord.ItemsSource = this.wordsItemsSourse = new ObservableCollection<string>(items);
                        this.listWord.SelectedIndex = 0;
                        this.listWord.UpdateLayout();
                    }
                    this.searchBlock.Visibility = Visibility.Hidden;
                    return;
                case 1:
                    cSearchBlock.Height = new GridLength(0, GridUnitType.Pixel);
                    this.listMoreMenu.Visibility = Visibility.Hidden;
                    definitionBlock.Visibility = Visibility.Visible;
                    // Same steps as history, but for the bookmark file. While this entry stays
                    // selected, btBookmark_Click edits the collection built here in place.
                    if (remembers.Count == 0)
                    {
                        this.messageEmpty.Text = "បញ្ជីទទេ";
                        this.messageEmpty.Visibility = Visibility.Visible;
                        this.wordsItemsSourse.Clear();
                    }
                    else
                    {
                        this.messageEmpty.Visibility = Visibility.Hidden;
                        var items = (List<string>)remembers;
                        this.listWord.ItemsSource = this.wordsItemsSourse = new ObservableCollection<string>(items);
                        this.listWord.SelectedIndex = 0;
                        this.listWord.UpdateLayout();
                    }
                    this.searchBlock.Visibility = Visibility.Hidden;
                    return;
                case 3:
                    cSearchBlock.Height = new GridLength(0, GridUnitType.Pixel);
                    // Position 3 swaps the word and definition area for the more menu. Selecting
                    // that menu's first entry navigates the frame to the first page.
                    this.listMoreMenu.Visibility = Visibility.Visible;
                    this.searchBlock.Visibility = Visibility.Hidden;
                    this.definitionBlock.Visibility = Visibility.Hidden;
                    listMoreMenu.SelectedIndex = 0;
                    listMoreMenu.UpdateLayout();
                    return;
            }
        }

        private async void delayBeforeRest()
        {
            await Task.Run(() => {
                do
                {
                    System.Threading.Thread.Sleep(100);
                    // Interlocked makes the decrement atomic against other access to timer. A
                    // reset to 500 from the UI thread can land between steps and simply lengthens
                    // the loop.
                    System.Threading.Interlocked.Add(ref timer, -100);
                } while (timer > 0);
            });
            // The arguments are limit then offset. Limit 0 becomes 20000 inside search, and offset
            // 20 skips the rows the first-page pass already showed, so the rest are appended. The
            // await has resumed on the UI thread, so controls may be touched here.
            this.search(0, 20);
            listWord.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Auto);
        }
        
        /// <summary>
        /// Hides the scroll bar while only the first page is shown; delayBeforeRest restores it
        /// after the rest is appended. Waits until delayBeforeRest's countdown has dropped to 400
        /// ms or less, about 100 ms without a new reset.
        /// </summary>
        private async void delayBeforeFirstPage()
        {
            listWord.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Hidden);
            await Task.Run(() => {
                do
                {
                    System.Threading.Thread.Sleep(100);
                } while (timer > 400);
            });
            // Limit 20 and offset 0: search clears the list and fills it with the first 20
            // matches.
            this.search(20, 0);
        }

        /// <summary>
        /// Search debounce. Each keystroke resets timer to 500 ms. A new delayBeforeRest starts
        /// only when no countdown is active (timer &lt;= 0); otherwise the reset just extends the
        /// running one. delayBeforeFirstPage starts only once the countdown has already passed
        /// 400 ms, so a burst of typing starts a single first-page search. Example: one key at 0 ms
        /// shows the first 20 matches at about 100 ms and appends the rest at about 500 ms; further
        /// keys inside that window push the full set back to about 500 ms after the last one.
        /// </summary>
        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The first-page check reads timer before the reset below. If it came after the reset,
            // timer would always be 500 and the first page would never start.
            if(timer <= 400)
            {
                this.delayBeforeFirstPage();
            }
            // A timer at or below 0 means no delayBeforeRest loop is running, so one is started.
            // Otherwise the running loop simply sees the new 500.
            if (timer <= 0)
            {
                timer = 500;
                this.delayBeforeRest();
            }
            else
            {
                timer = 500;
            }
        }

        private void search(int limit = 0, int offset = 0)
        {
            // Limit 0 stands for everything, capped at 20000 rows. The callers are search(20, 0)
            // for the first page and search(0, 20) for the rest.
            if (limit == 0)
            {
                limit = 20000;
            }
            if (txtSearch.Text.Length > 0)
            {
                // Builds a pattern with a wildcard around every character, which matches the
                // letters in order with anything between them. Example: ab becomes %a%b%.
                string search = "%";
                foreach (char chr in txtSearch.Text)
                {
                    search = search + chr + "%";
                }
                // FromSql turns the {n} placeholders into query parameters. The union joins five
                // branches: exact match, prefix, substring, in-order characters, and words whose
                // definition or example contains the text. Limit and offset then page over the
                // combined rows.
                var lexicalentries = Context.Lexicalentry.FromSql(
                    "SELECT DISTINCT writtenForm, id, partOfSpeech, pronunciation, wordRoot\r\n" +
                    "                    FROM (SELECT writtenForm, id, partOfSpeech, pronunciation, wordRoot\r\n" +
                    "                    FROM lexicalentry \r\n" +
                    "                    WHERE writtenForm = {0} GROUP By writtenForm UNION ALL SELECT writtenForm, id, partOfSpeech, pronunciation, wordRoot\r\n" +
                    "                    FROM lexicalentry \r\n" +
                    "                    WHERE writtenForm like {1} GROUP By writtenForm UNION ALL SELECT writtenForm, id, partOfSpeech, pronunciation, wordRoot\r\n" +
                    "                    FROM lexicalentry \r\n" +
                    "                    WHERE writtenForm like {2} GROUP By writtenForm UNION ALL SELECT writtenForm, id, partOfSpeech, pronunciation, wordRoot\r\n" +
                    "                    FROM lexicalentry \r\n" +
                    "                    WHERE writtenForm like {3} GROUP By writtenForm UNION ALL SELECT lexicalentry.writtenForm as writtenForm, lexicalentry.id as id, lexicalentry.partOfSpeech as partOfSpeech, lexicalentry.pronunciation as pronunciation, lexicalentry.wordRoot as wordRoot\r\n" +
                    "\t\t\t\t\tFROM lexicalentry \r\n" +
                    "\t\t\t\t\tINNER JOIN sense on lexicalentry.id = sense.lexicalEntryId \r\n" +
                    "\t\t\t\t\tINNER JOIN synset ON sense.synsetid = synset.id \r\n" +
                    "                    INNER JOIN statement ON synset.id = statement.synsetid \r\n" +
                    "\t\t\t\t\tWHERE synset.definition like {4} OR statement.example like {5} GROUP BY writtenForm) limit {6} offset {7}\r\n" +
                    "                    ", txtSearch.Text, txtSearch.Text + "%", "%" + txtSearch.Text + "%", search, "%" + txtSearch.Text + "%", "%" + txtSearch.Text + "%", limit, offset).ToList();
                string currentWord = "";
                // Only the first-page pass clears the list; the second pass appends after it.
                if (offset == 0) {
                    wordsItemsSourse.Clear();
                }
                foreach (var lexi in lexicalentries)
                {
                    // A written form matched by several branches can come back in more than one
                    // row. Only a repeat of the row just before it is skipped.
                    if (currentWord != lexi.writtenForm)
                    {
                        wordsItemsSourse.Add(lexi.writtenForm);
                        currentWord = lexi.writtenForm;
                    }
                }
            }
            else
            {
                // With no search text, the first pass rebinds the full list and the offset pass
                // has nothing to add.
                if (offset == 0)
                {
                    this.listWord.ItemsSource = this.wordsItemsSourse = new ObservableCollection<string>(Lexicalentries);
                }
            }
            // An empty result shows one message when search text is present and another when the
            // box is empty.
            if (wordsItemsSourse.Count == 0)
            {
                if (txtSearch.Text.Length > 0)
                {
                    messageEmpty.Text = "កម្មវិធីពុំអាចស្វែងរកឃើញនូវពាក្យនេះទេ";
                }
                else
                {
                    messageEmpty.Text = "បញ្ជីទទេ";
                }
                messageEmpty.Visibility = Visibility.Visible;
            }
            else if (messageEmpty.Visibility == Visibility.Visible)
            {
                messageEmpty.Visibility = Visibility.Hidden;
            }
            if (listWord.Items.Count > 0)
            {
                // Each pass scrolls the list back to its first word.
                listWord.ScrollIntoView(listWord.Items[0]);
            }
        }

        private void listMoreMenu_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.listMoreMenu.SelectedIndex != -1)
            {
                // Positions map to pages as follows: 0 Introduction, 1 About, 2 Keyword, 3 Letter,
                // 4 Help, 5 Team, 7 AboutProgram. Position 6 opens the contact form and creates no
                // page.
                switch (this.listMoreMenu.SelectedIndex)
                {
                    case 0:
                        newPage = new DorleVo.Introduction();
                        break;
                    case 1:
                        newPage = new DorleVo.About();
                        break;
                    case 5:
                        newPage = new DorleVo.Team();
                        break;
                    case 4:
                        newPage = new DorleVo.Help();
                        break;
                    case 2:
                        newPage = new DorleVo.Keyword();
                        break;
                    case 3:
                        newPage = new DorleVo.Letter();
                        break;
                    case 6:
                        openContact();
                        break;
                    case 7:
                        newPage = new DorleVo.AboutProgram();
                        break;
                }
                // For position 6, newPage still holds the page made for an earlier position, so
                // the frame navigates to that page. moreMenuFrame_GotFocus later moves the list
                // selection back to match it.
                moreMenuFrame.NavigationService.Navigate(newPage);
            }
        }

        private void openContact()
        {
            // While a send is running, the panel is only reopened, so its message and fields stay
            // as they are.
            if (isSending) {
                (Resources["feedbackOpen"] as Storyboard).Begin();
            }
            else
            {
                // Contact mode: the subject is editable and empty, and cancel is hidden.
                // btsend_Click, send and btFeedbackBack_Click tell the two modes apart by the
                // texts set here in wordLable and feedbackTitle, so these strings must stay in
                // step with those checks.
                feedbackTitle.Text = "ទំនាក់ទំនងយើងខ្ញុំ";
                wordLable.Text = phdWord.Text = "ប្រធានបទ";
                phdComment.Text = "ពណ៌នានៅទីនេះ";
                btsendContent.Text = "ផ្ញើសារ";
                btCancel.Visibility = Visibility.Hidden;
                btsend.IsEnabled = btCancel.IsEnabled = txtEmail.IsEnabled = txtUsername.IsEnabled = txtComment.IsEnabled = true;
                this.txtUsername.Focus();
                this.pgrSend.Visibility = Visibility.Hidden;
                this.feedbackBlock.Visibility = Visibility.Visible;
                this.feedbackMsgBlock.Visibility = Visibility.Hidden;
                this.feedbackMsg.Text = "";
                this.txtComment.Text = this.txtWord.Text = "";
                this.txtWord.IsEnabled = true;
                // The saved name and email fill their boxes only when the boxes are empty, so text
                // typed earlier is kept.
                if(this.txtUsername != null)
                {
                    if(this.txtUsername.Text.Length == 0)
                    {
                        this.txtUsername.Text = DorleVo.Properties.Settings.Default.username;
                    }
                }
                if(this.txtEmail != null)
                {
                    if (this.txtEmail.Text.Length == 0)
                    {
                        this.txtEmail.Text = DorleVo.Properties.Settings.Default.email;
                    }
                }
                errorValidateLable.Visibility = Visibility.Hidden;
                (Resources["feedbackOpen"] as Storyboard).Begin();
            }
        }

        private void btFeedback_Click(object sender, RoutedEventArgs e)
        {
            this.scrFeedback.ScrollToHome();
            if (isSending)
            {
                (Resources["feedbackOpen"] as Storyboard).Begin();
            }
            else
            {
                // Report mode: the same form as contact, but the subject is fixed to the shown
                // word and disabled, and the cancel button is visible.
                feedbackTitle.Text = "របាយការណ៍";
                wordLable.Text = phdWord.Text = "ពាក្យ";
                phdComment.Text = "ពណ៌នាកំហុសនៅទីនេះ";
                btsendContent.Text = "រាយការណ៍";
                btCancel.Visibility = Visibility.Visible;
                btsend.IsEnabled = btCancel.IsEnabled = txtEmail.IsEnabled = txtUsername.IsEnabled = txtComment.IsEnabled = true;
                this.txtUsername.Focus();
                this.pgrSend.Visibility = Visibility.Hidden;
                this.feedbackBlock.Visibility = Visibility.Visible;
                this.feedbackMsgBlock.Visibility = Visibility.Hidden;
                this.txtComment.Text = feedbackMsg.Text = "";
                // The reported word is showingWord. After a not-found search it is empty, so the
                // subject is empty and the subject check in btsend_Click stops the send.
                this.txtWord.Text = this.showingWord;
                this.txtWord.IsEnabled = false;
                if (this.txtUsername != null)
                {
                    if (this.txtUsername.Text.Length == 0)
                    {
                        this.txtUsername.Text = DorleVo.Properties.Settings.Default.username;
                    }
                }
                if (this.txtEmail != null)
                {
                    if (this.txtEmail.Text.Length == 0)
                    {
                        this.txtEmail.Text = DorleVo.Properties.Settings.Default.email;
                    }
                }
                errorValidateLable.Visibility = Visibility.Hidden;
                (Resources["feedbackOpen"] as Storyboard).Begin();
            }
        }

        private void btBackWord_Click(object sender, RoutedEventArgs e)
        {
            // Pops the newest word and shows it without recording history or pushing anything, so
            // repeated clicks walk back until the stack is empty.
            if (oldWord.Count > 0)
            {
                var word = oldWord[oldWord.Count - 1];
                oldWord.RemoveAt(oldWord.Count - 1);
                show_definition(word, false, sizeIndex);
            }
        }

        private void show_definition(object word, bool isRecord = true, double size = 0)
        {
            // size is the font step, and doubling it turns step 3 into 6 points. At that step the
            // headword is 36, the pronunciation, part of speech and definitions are 24, and the
            // examples are 21.
            size *= 2;
            // Undoes the read-only look that txtSearch_KeyDown sets for the not-found message.
            txtdefinition.Focusable = true;
            txtdefinition.Cursor = null;
            this.showingWord = word.ToString();
            scrDefinition.ScrollToHome();
            // Recording is skipped for back, size and first-show calls. A word already in history
            // moves to the front instead of appearing twice.
            if (!showingWord.Equals("") & isRecord)
            {
                if (histories.Contains(showingWord))
                {
                    histories.MoveToFirst(showingWord);
                }
                else
                {
                    histories.Add(showingWord);
                }
            }
            // The bookmark toggle reflects the stored list for every word shown, whether or not it
            // was recorded.
            if (remembers.Contains(showingWord))
            {
                btBookmark.IsChecked = true;
            }
            else
            {
                btBookmark.IsChecked = false;
            }
            // This is a query, not a list: FirstOrDefault and the foreach below each run it
            // against the database. Each row is one entry with this written form, so a form with
            // two rows gets two part-of-speech headings, each followed by that row's senses.
            var lexicalentries = Context.Lexicalentry.FromSql("SELECT * FROM lexicalentry WHERE writtenForm={0}", word);
            txtdefinition.Document.Blocks.Clear();
            // txtComment belongs to the feedback form. Showing any word, including a font-size
            // redraw, empties it.
            this.txtComment.Text = "";
            #region Added Word
            Paragraph paragraph = new Paragraph();
            paragraph.Margin = new Thickness(0);
            Run run = new Run();
            run.FontSize = (30 + size);
            run.Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
            run.Text = word as string;
            paragraph.Inlines.Add(run);
            txtdefinition.Document.Blocks.Add(paragraph);
            #endregion
            #region Added Pronunciation
            // Pronunciation is taken from the first row only; an unknown word has none.
            if (lexicalentries.FirstOrDefault()?.pronunciation.Length > 0)
            {
                Paragraph pronunciationParagraph = new Paragraph();
                pronunciationParagraph.Margin = new Thickness(0);
                Run pronunciationRun = new Run();
                pronunciationRun.FontSize = (18 + size);
                pronunciationRun.Text = word as string;
                pronunciationRun.Foreground = new SolidColorBrush(Color.FromArgb(255, 93, 93, 93));
                pronunciationRun.Text = "(" + lexicalentries.FirstOrDefault().pronunciation + ")";
                pronunciationParagraph.Inlines.Add(pronunciationRun);
                txtdefinition.Document.Blocks.Add(pronunciationParagraph);
            }
            #endregion
            foreach (var lexical in lexicalentries)
            {
                #region Added Part Of Speech
                // An empty code gets no heading. An unlisted code is shown as stored, because
                // partOfSpeechConvert returns it unchanged.
                if (lexical.partOfSpeech != "")
                {
                    Paragraph partOfSpeechParagraph = new Paragraph();
                    partOfSpeechParagraph.Margin = new Thickness(0, 15, 0, 5);
                    Run partOfSpeechRun = new Run();
                    partOfSpeechRun.FontSize = (18 + size);
                    partOfSpeechRun.Foreground = new SolidColorBrush(Color.FromArgb(255, 211, 12, 12));
                    partOfSpeechRun.Text = partOfSpeechConvert(lexical.partOfSpeech);
                    partOfSpeechParagraph.Inlines.Add(partOfSpeechRun);
                    txtdefinition.Document.Blocks.Add(partOfSpeechParagraph);
                }
                #endregion
                // Each sense points to a synset id. Each synset found becomes one paragraph that
                // holds its definition and, after line breaks, its examples.
                var senses = Context.Sense.FromSql("SELECT * FROM sense WHERE lexicalEntryId={0}", lexical.id);
                foreach (var sense in senses)
                {
                    var synsets = Context.Synset.FromSql("SELECT * FROM synset WHERE id={0}", sense.synsetid);
                    foreach (var synset in synsets)
                    {
                        #region Added Definition
                        Paragraph definitionParagraph = new Paragraph();
                        definitionParagraph.Margin = new Thickness(0, 5, 0, 7);
                        #region txtSearch
                        // Highlighting needs all of these: the search menu, non-empty search text,
                        // a selected list word that is not the search text itself, and the text
                        // appearing in this definition when both are lowered. A word opened from a
                        // selection has no list selection, so it gets no highlight.
                        if(this.listMenu.SelectedIndex == 0 && txtSearch.Text.Length > 0 && listWord.SelectedItem != null && (listWord.SelectedItem as String) != txtSearch.Text && synset.definition.ToLower().Contains(txtSearch.Text.ToLower()))
                        {
                            var def = synset.definition;
                            // Each pass emits the text before the next match, then the match with
                            // the highlight background, and continues after it. Example:
                            // definition abcXYabXY with search xy gives runs abc, XY, ab, XY, and
                            // both XY runs are highlighted.
                            while (def.Length > 0)
                            {
                                try
                                {
                                    if (def.ToLower().Contains(txtSearch.Text.ToLower()))
                                    {
                                        int index = def.ToLower().IndexOf(txtSearch.Text.ToLower());
                                        var definitionRun = new Run();
                                        if (index > 0)
                                        {
                                            definitionRun.FontSize = (18 + size);
                                            definitionRun.Text = def.Substring(0, index);
                                            definitionRun.Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
                                            definitionParagraph.Inlines.Add(definitionRun);
                                        }
                                        definitionRun = new Run();
                                        definitionRun.FontSize = (18 + size);
                                        // The match is cut from the original text using the index
                                        // found in the lowered text and the search text's length,
                                        // so the shown run keeps its own case.
                                        definitionRun.Text = def.Substring(index, txtSearch.Text.Length);
                                        definitionRun.Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
                                        definitionRun.Background = new SolidColorBrush(Color.FromArgb(255, 234, 186, 95));
                                        definitionParagraph.Inlines.Add(definitionRun);
                                        def = def.Substring(index + txtSearch.Text.Length);
                                    }
                                    else
                                    {
                                        var definitionRun = new Run();
                                        definitionRun.FontSize = (18 + size);
                                        definitionRun.Text = def;
                                        definitionRun.Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
                                        definitionParagraph.Inlines.Add(definitionRun);
                                        def = "";
                                    }
                                }
                                catch(Exception)
                                {
                                    // Any exception ends the loop and keeps the runs already added
                                    // for this definition.
                                    break;
                                }
                            }
                        }
                        else
                        {
                            var definitionRun = new Run();
                            definitionRun.FontSize = (18 + size);
                            definitionRun.Text = synset.definition;
                            definitionRun.Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
                            definitionParagraph.Inlines.Add(definitionRun);
                        }
                        #endregion
                        var statements = Context.Statement.FromSql("SELECT * FROM statement WHERE synsetId={0}", synset.id);
                        foreach(var statement in statements)
                        {
                            // Empty examples are skipped. Every other example starts on a new line
                            // inside the definition's paragraph.
                            if (statement.example != "")
                            {
                                definitionParagraph.Inlines.Add(new LineBreak());
                                #region txtSearch
                                // Same highlighting rules and splitting as for the definition,
                                // with the example font size and colour.
                                if (this.listMenu.SelectedIndex == 0 && txtSearch.Text.Length > 0 && listWord.SelectedItem != null && (listWord.SelectedItem as String) != txtSearch.Text && statement.example.ToLower().Contains(txtSearch.Text.ToLower()))
                                {
                                    var def = statement.example;
                                    while (def.Length > 0)
                                    {
                                        try
                                        {
                                            if (def.ToLower().Contains(txtSearch.Text.ToLower()))
                                            {
                                                int index = def.ToLower().IndexOf(txtSearch.Text.ToLower());
                                                var exampleRun = new Run();
                                                if (index > 0)
                                                {
                                                    exampleRun.FontSize = (15 + size);
                                                    exampleRun.Foreground = new SolidColorBrush(Color.FromArgb(255, 5, 58, 192));
                                                    exampleRun.Text = def.Substring(0, index);
                                                    definitionParagraph.Inlines.Add(exampleRun);
                                                }
                                                exampleRun = new Run();
                                                exampleRun.FontSize = (15 + size);
                                                exampleRun.Foreground = new SolidColorBrush(Color.FromArgb(255, 5, 58, 192));
                                                exampleRun.Background = new SolidColorBrush(Color.FromArgb(255, 234, 186, 95));
                                                exampleRun.Text = def.Substring(index, txtSearch.Text.Length);
                                                definitionParagraph.Inlines.Add(exampleRun);
                                                def = def.Substring(index + txtSearch.Text.Length);
                                            }
                                            else
                                            {
                                                var exampleRun = new Run();
                                                exampleRun.FontSize = (15 + size);
                                                exampleRun.Foreground = new SolidColorBrush(Color.FromArgb(255, 5, 58, 192));
                                                exampleRun.Text = def ;
                                                definitionParagraph.Inlines.Add(exampleRun);
                                                def = "";
                                            }
                                        }
                                        catch (Exception)
                                        {
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    var exampleRun = new Run();
                                    exampleRun.FontSize = (15 + size);
                                    exampleRun.Foreground = new SolidColorBrush(Color.FromArgb(255, 5, 58, 192));
                                    exampleRun.Text = statement.example;
                                    definitionParagraph.Inlines.Add(exampleRun);
                                }
                                #endregion
                            }
                        }
                        txtdefinition.Document.Blocks.Add(definitionParagraph);
                        // The option panel becomes visible once any definition is rendered. A word
                        // with no synsets leaves it as it was.
                        option.Visibility = Visibility.Visible;
                        #endregion
                    }
                }
            }
        }

        #region To Khmer Number
        private string toKhmerNumber(int number)
        {
            // Recursive: the rest of the number is converted first and the last digit is mapped.
            // Example: 205 gives toKhmerNumber(20) + ៥, and 20 gives ២ + ០, so the result is ២០៥.
            if (number < 10)
            {
                switch (number)
                {
                    case 0 : return "០";
                    case 1 : return "១";
                    case 2 : return "២";
                    case 3 : return "៣";
                    case 4 : return "៤";
                    case 5 : return "៥";
                    case 6 : return "៦";
                    case 7 : return "៧";
                    case 8 : return "៨";
                    default: return "៩";
                }
            }
            else
            {
                return toKhmerNumber(number / 10) + toKhmerNumber(number % 10);
            }
        }
        #endregion

        #region PartOfSpeech Convertion
        private string partOfSpeechConvert(string partOfSpeech)
        {
            string pos = partOfSpeech;
            // Expands a stored abbreviation to its full form. Any code not listed is returned
            // unchanged.
            switch (partOfSpeech)
            {
                case "កិ":
                    pos = "កិរិយាសព្ទ";
                    break;
                case "កិវិ":
                    pos = "កិរិយាវិសេសន៍";
                    break;
                case "កិនុ":
                    pos = "កិរិយានុគ្រោះ";
                    break;
                case "គុ":
                    pos = "គុណសព្ទ";
                    break;
                case "ន":
                    pos = "នាមសព្ទ";
                    break;
                case "សព្វ":
                    pos = "សព្វនាម";
                    break;
                case "និ":
                    pos = "និបាតសព្ទ";
                    break;
                case "និស":
                    pos = "និបាតសព្ទជាសន្ធាន";
                    break;
                case "សន្ធ":
                    pos = "សន្ធាន";
                    break;
                case "បុ":
                    pos = "បុសសព្វនាម";
                    break;
                case "វិស":
                    pos = "វិសេសនសព្វនាម";
                    break;
                case "ឧ":
                    pos = "ឧទានសព្ទ";
                    break;
                case "អានិ":
                    pos = "អាយតនិបាត";
                    break;
                case "ប":
                    pos = "បរិវារសព្ទ";
                    break;
                case "សំខ្យា":
                    pos = "សំខ្យាសព្វ";
                    break;
                case "សំខ្យានុ":
                    pos = "សំខ្យានុគ្រោះ";
                    break;
                case "បូសំ":
                    pos = "បុរណសំខ្យា";
                    break;
                case "បសំ":
                    pos = "បកតិសំខ្យា";
                    break;
            }
            return pos;
        }

        private void txtdefinition_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // An empty selection closes the option panel.
            if(txtdefinition.Selection.Text.Length > 0)
            {
                selectedText = txtdefinition.Selection.Text;
                // Removing line breaks and trimming lets a selection that crosses a line still
                // look up as one word. selectedText keeps the raw text for copying.
                selectedWord = txtdefinition.Selection.Text.Replace("\r\n", "").Replace("\n", "").Replace("\r", "");
                selectedWord = selectedWord.Trim();
                if (selectedWord.Length > 0)
                {
                    // btoption_Click compares the label chosen here, so both places must use the
                    // same strings. The first label is for a known word and opens its definition;
                    // the second sends the text to the search box.
                    if (this.Lexicalentries.Where(lexical => lexical == selectedWord).Count() > 0)
                    {
                        txtoption.Text = "និយមន័យ";
                    }
                    else
                    {
                        txtoption.Text = "ស្វែងរក";
                    }
                    // The open animation runs only when the panel is not already showing.
                    if (!isShowingSelectOption)
                    {
                        (Resources["open"] as Storyboard).Begin();
                        isShowingSelectOption = true;
                    }
                }
                else
                {
                    (Resources["close"] as Storyboard).Begin();
                    isShowingSelectOption = false;
                }
            }
            else
            {
                (Resources["close"] as Storyboard).Begin();
                isShowingSelectOption = false;
            }
        }
        #endregion
        
        private void listWord_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A selection back to -1, as set by btoption_Click and by the not-found case, is
            // ignored. It neither shows a word nor clears the back stack.
            if (listWord.Items.Count > 0)
            {
                if (listWord.SelectedIndex != -1)
                {
                    // A word picked from the list is recorded in history and starts a fresh back
                    // stack.
                    show_definition(listWord.SelectedItem, true, sizeIndex);
                    oldWord.Clear();
                }
            }
        }

        private void selectWord(object word)
        {
            // Setting SelectedItem raises listWord_SelectionChanged, which shows the word; the
            // scroll and layout calls then bring it into view.
            listWord.SelectedItem = word;
            listWord.ScrollIntoView(listWord.SelectedItem);
            listWord.UpdateLayout();
        }

        private void txtSearch_KeyDown(object sender, KeyEventArgs e)
        {
            // These keys act only when the list has items.
            if (!listWord.Items.IsEmpty)
            {
                if (e.Key == Key.Return)
                {
                    // Enter on a known word selects it in the list, which shows it. Nothing
                    // happens when that word is already the one shown.
                    if (Lexicalentries.Contains(txtSearch.Text))
                    {
                        if (!txtSearch.Text.Equals(showingWord))
                        {
                            selectWord(txtSearch.Text);
                        }
                    }
                    else
                    {
                        // Enter on unknown, non-empty text clears the selection and replaces the
                        // definition with a centred message. The box is made unfocusable with an
                        // arrow cursor, so the message cannot be selected, and showingWord becomes
                        // empty.
                        if (txtSearch.Text.Length > 0)
                        {
                            listWord.SelectedIndex = -1;
                            listWord.UpdateLayout();
                            txtdefinition.Document.Blocks.Clear();
                            showingWord = "";
                            Paragraph paragraph = new Paragraph();
                            paragraph.Margin = new Thickness(0, 5, 0, 5);
                            paragraph.TextAlignment = TextAlignment.Center;
                            Run run = new Run();
                            run.FontSize = 18;
                            run.Text = "\nកម្មវិធីពុំអាចស្វែងរកឃើញនូវពាក្យនេះទេ";
                            run.Foreground = new SolidColorBrush(Colors.Gray);
                            paragraph.Inlines.Add(run);
                            paragraph.Inlines.Add(new LineBreak());
                            txtdefinition.Document.Blocks.Add(paragraph);
                            txtdefinition.Focusable = false;
                            txtdefinition.Cursor = Cursors.Arrow;
                            option.Visibility = Visibility.Hidden;
                        }
                    }
                    e.Handled = true;
                }
                else if(e.Key == Key.Down)
                {
                    // Down selects the first word and moves focus to its list item. UpdateLayout
                    // runs first so that ContainerFromItem finds a generated container.
                    listWord.SelectedIndex = 0;
                    listWord.UpdateLayout();
                    ((ListBoxItem)listWord.ItemContainerGenerator.ContainerFromItem(listWord.SelectedItem)).Focus();
                    e.Handled = true;
                }
            }
        }
        #endregion

        //------------------------------------------------------------------------------------------------------------------------
        #region Bookmark

        private void btBookmark_Click(object sender, RoutedEventArgs e)
        {
            // Toggles showingWord in the bookmark file. When the bookmark list is on screen, the
            // bound collection is edited in place and the selection index kept, so the view
            // follows without being rebuilt.
            if (!remembers.Contains(showingWord))
            {
                remembers.Add(showingWord);
                if (listMenu.SelectedIndex == 1)
                {
                    messageEmpty.Visibility = Visibility.Hidden;
                    int selectIndex = listWord.SelectedIndex;
                    wordsItemsSourse.Add(showingWord);
                    // The old index is kept while it is in range, otherwise the last item is
                    // taken. Example: adding to a list of 3 with index 2 gives 4 items; 4 > 3, so
                    // index 2 stays.
                    if (listWord.Items.Count > selectIndex + 1)
                    {
                        listWord.SelectedIndex = selectIndex;
                    }
                    else
                    {
                        listWord.SelectedIndex = listWord.Items.Count - 1;
                    }
                    listWord.UpdateLayout();
                }
            }
            else
            {
                remembers.Remove(showingWord);
                if (listMenu.SelectedIndex == 1)
                {
                    // Removing the last bookmark shows the empty message instead of an empty list.
                    if (remembers.Count == 0)
                    {
                        messageEmpty.Text = "បញ្ជីទទេ";
                        messageEmpty.Visibility = Visibility.Visible;
                        wordsItemsSourse.Clear();
                    }
                    else
                    {
                        messageEmpty.Visibility = Visibility.Hidden;
                        int selectIndex = listWord.SelectedIndex;
                        wordsItemsSourse.Remove(showingWord);
                        // After a removal, the same index points to the next word. Example: with 5
                        // words, removing index 4 leaves 4 items; 4 > 5 is false, so index 3, the
                        // new last word, is selected.
                        if (listWord.Items.Count > selectIndex + 1)
                        {
                            listWord.SelectedIndex = selectIndex;
                        }
                        else
                        {
                            listWord.SelectedIndex = listWord.Items.Count - 1;
                        }
                        listWord.UpdateLayout();
                    }
                }
            }
        }
        #endregion

        //------------------------------------------------------------------------------------------------------------------------
        #region Share

        private void btShare_Click(object sender, RoutedEventArgs e)
        {
            // Opens the share page with the system's default handler and copies the whole
            // definition, as plain text, to the clipboard.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://www.facebook.com/sharer.php?u=https://facebook.com"));
            e.Handled = true;
            TextRange richTextDocument = new TextRange(txtdefinition.Document.ContentStart, txtdefinition.Document.ContentEnd);
            System.Windows.Clipboard.SetText(richTextDocument.Text);
        }
        #endregion

        //------------------------------------------------------------------------------------------------------------------------
        #region Select Option
        [DllImport("user32.dll")]
        public static extern int ToUnicode(
            uint wVirtKey,
            uint wScanCode,
            byte[] lpKeyState,
            [Out, MarshalAs(UnmanagedType.LPWStr)]
            StringBuilder pwszBuff,
            int cchBuff,
            uint wFlags);

        /// <summary>
        /// Win32 user32 calls used by GetCharFromKey. GetKeyboardState reads the 256-byte state of
        /// every key, MapVirtualKey turns a virtual key into a scan code, and ToUnicode gives the
        /// characters these produce under the active layout.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool GetKeyboardState(byte[] lpKeyState);

        [DllImport("user32.dll")]
        public static extern uint MapVirtualKey(uint uCode, MapType uMapType);

        /// <summary>
        /// Win32 MAPVK translation modes; only MAPVK_VK_TO_VSC is used here.
        /// </summary>
        public enum MapType : uint
        {
            MAPVK_VK_TO_VSC = 0x0,
            MAPVK_VSC_TO_VK = 0x1,
            MAPVK_VK_TO_CHAR = 0x2,
            MAPVK_VSC_TO_VK_EX = 0x3,
        }

        private void selectOption_MouseEnter(object sender, MouseEventArgs e)
        {
            isSelectOptionHover = true;
        }

        private void selectOption_MouseLeave(object sender, MouseEventArgs e)
        {
            isSelectOptionHover = false;
        }

        private void txtdefinition_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Reopens the option panel when a mouse release leaves text selected and the panel is
            // closed.
            if (txtdefinition.Selection.Text.Length > 0)
            {
                if (!isShowingSelectOption)
                {
                    (Resources["open"] as Storyboard).Begin();
                    isShowingSelectOption = true;
                }
            }
        }

        private void btoption_Click(object sender, RoutedEventArgs e)
        {
            // Collapsing the selection to its start clears it. The word to act on was already
            // stored in selectedWord by txtdefinition_SelectionChanged.
            txtdefinition.Selection.Select(txtdefinition.Selection.Start, txtdefinition.Selection.Start);
            if (txtoption.Text == "និយមន័យ")
            {
                // Opening the selected word pushes the current word onto the back stack, unless
                // the two are the same.
                if (showingWord != selectedWord)
                {
                    // Deselecting the list first means listWord_SelectionChanged skips this change
                    // and keeps the back stack, and the list stops marking the previous word.
                    listWord.SelectedIndex = -1;
                    listWord.UpdateLayout();
                    oldWord.Add(showingWord);
                    show_definition(selectedWord, true, sizeIndex);
                }
            }
            else
            {
                // Text that is not a known word goes to the search tab. Setting txtSearch.Text
                // starts the debounced search.
                listMenu.SelectedIndex = 0;
                listMenu.UpdateLayout();
                txtSearch.Text = selectedWord;
                txtSearch.Focus();
                txtSearch.SelectionStart = txtSearch.Text.Length;
            }
            (Resources["close"] as Storyboard).Begin();
            // Both flags reset together with the close animation, so the next selection opens the
            // panel again.
            isSelectOptionHover = false;
            isShowingSelectOption = false;
        }

        private void btcopy_Click(object sender, RoutedEventArgs e)
        {
            txtdefinition.Selection.Select(txtdefinition.Selection.Start, txtdefinition.Selection.Start);
            // The raw selection, line breaks included, is what gets copied.
            if (selectedText.Length > 0)
            {
                System.Windows.Clipboard.SetText(selectedText);
            }
            (Resources["close"] as Storyboard).Begin();
            isSelectOptionHover = false;
            isShowingSelectOption = false;
        }

        private void txtdefinition_LostFocus(object sender, RoutedEventArgs e)
        {
            // The selection is not cleared on focus loss while the pointer is over the option
            // panel, so a click there still finds its selection.
            if (!isSelectOptionHover)
            {
                txtdefinition.Selection.Select(txtdefinition.Selection.Start, txtdefinition.Selection.Start);
            }
        }

        private void btSizeIncrease_Click(object sender, RoutedEventArgs e)
        {
            // The step stays within 0 to 9. Each change redraws the shown word without recording
            // history and saves the step. Any click also re-enables the opposite button.
            if (sizeIndex < 9)
            {
                sizeIndex++;
                show_definition(showingWord, false, sizeIndex);
                if(sizeIndex == 9)
                {
                    btSizeIncrease.IsEnabled = false;
                    btSizeIncrease.Opacity = 0.5;
                }
                DorleVo.Properties.Settings.Default.fontSizeIndex = sizeIndex;
                DorleVo.Properties.Settings.Default.Save();
            }
            if(btSizeDecrease.IsEnabled == false)
            {
                btSizeDecrease.IsEnabled = true;
                btSizeDecrease.Opacity = 1;
            }
        }

        private void btSizeDecrease_Click(object sender, RoutedEventArgs e)
        {
            if (sizeIndex > 0)
            {
                sizeIndex--;
                show_definition(showingWord, false, sizeIndex);
                if (sizeIndex == 0)
                {
                    btSizeDecrease.IsEnabled = false;
                    btSizeDecrease.Opacity = 0.5;
                }
                DorleVo.Properties.Settings.Default.fontSizeIndex = sizeIndex;
                DorleVo.Properties.Settings.Default.Save();
            }
            if (btSizeIncrease.IsEnabled == false)
            {
                btSizeIncrease.IsEnabled = true;
                btSizeIncrease.Opacity = 1;
            }
        }
        #endregion

        //------------------------------------------------------------------------------------------------------------------------
        #region Feedback

        private void btsend_Click(object sender, RoutedEventArgs e)
        {
            // All inputs are disabled before validation. They are re-enabled only when a check
            // fails; on success they stay disabled until send finishes. Checks stop at the first
            // failure: name not empty, email at least 10 characters, subject not empty,
            // description at least 10 characters. A box showing its placeholder hint counts as
            // empty.
            pgrSend.Visibility = Visibility.Visible;
            errorValidateLable.Visibility = Visibility.Hidden;
            btsend.IsEnabled = btCancel.IsEnabled = txtUsername.IsEnabled = txtEmail.IsEnabled = txtComment.IsEnabled = txtWord.IsEnabled = false;
            if (txtUsername.Text.Length == 0 || (String)txtUsername.Tag == "Placeholder") {
                errorValidateLable.Text = "សូមបំពេញឈ្មោះរបស់លោកអ្នក";
            }
            else if (txtEmail.Text.Length < 10 || (String)txtEmail.Tag == "Placeholder")
            {
                errorValidateLable.Text = "សូមបំពេញសារអេឡិចត្រូនិចរបស់លោកអ្នក ឲ្យបានត្រឹមត្រូវ";
            }
            else if (txtWord.Text.Length == 0)
            {
                errorValidateLable.Text = "សូមបំពេញនូវប្រធានបទរបស់លោកអ្នក";
            }
            else if (txtComment.Text.Length < 10 || (String)txtComment.Tag == "Placeholder")
            {
                errorValidateLable.Text = "សូម\u200Bសរសេរ\u200Bពណ៌នា\u200Bអោយ\u200Bបាន\u200Bក្បោះ\u200Bក្បាយ\u200Bជាង\u200Bនេះ";
            }
            else
            {
                pgrSend.Visibility = Visibility.Visible;
                this.send();
                return;
            }
            btsend.IsEnabled = btCancel.IsEnabled = txtEmail.IsEnabled = txtUsername.IsEnabled = txtComment.IsEnabled = true;
            // In report mode the subject stays locked to the shown word.
            if (this.wordLable.Text == "ពាក្យ")
            {
                txtWord.IsEnabled = false;
            }
            else
            {
                txtWord.IsEnabled = true;
            }
            this.pgrSend.Visibility = Visibility.Hidden;
            errorValidateLable.Visibility = Visibility.Visible;
        }

        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            (Resources["feedbackClose"] as Storyboard).Begin();
        }

        private async void send()
        {
            // isSending stays true unless a matching response arrives, so a true value after the
            // await means the send failed.
            isSending = true;
            // Json.NET serializes an ExpandoObject as a JSON object whose property names are the
            // members set here: username, password, name, email, phone, word and comment.
            dynamic feedback = new ExpandoObject();
            feedback.username = DatabaseInfo.USERNAME;
            feedback.password = DatabaseInfo.PASSWORD;
            // Name and email are saved to settings before sending, so they prefill the form next
            // time whatever the outcome.
            DorleVo.Properties.Settings.Default.username = feedback.name = txtUsername.Text;
            DorleVo.Properties.Settings.Default.email = feedback.email = txtEmail.Text;
            feedback.phone = "0";
            DorleVo.Properties.Settings.Default.Save();
            feedback.word = this.txtWord.Text;
            feedback.comment = this.txtComment.Text;
            string json = "";
            json = JsonConvert.SerializeObject(feedback);
            // A new request is built on every call, so a retry posts again from the start with the
            // boxes' current contents.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(FeedbackInfo.REQUESTURI);
            request.ContentType = "application/json";
            request.Method = "POST";
            // Writing the body and reading the response both block, so they run on a worker
            // thread. Errors are swallowed, which leaves isSending true.
            await Task.Run(() => {
                try
                {
                    using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                    {
                        streamWriter.Write(json);
                        streamWriter.Flush();
                        streamWriter.Close();
                    }
                }
                catch(Exception)
                {

                }
                try {
                    using (HttpWebResponse httpResponse = (HttpWebResponse)request.GetResponse())
                    {
                        // Success needs status 200 and a content type that contains json; any
                        // other reply counts as a failure.
                        if (httpResponse.StatusCode == HttpStatusCode.OK && httpResponse.ContentType.Contains("json"))
                        {
                            isSending = false;
                        }
                    }
                }
                catch(Exception)
                {

                }
            });
            // Back on the UI thread, the form is swapped for the result message and the retry
            // spinner is hidden.
            this.feedbackBlock.Visibility = Visibility.Hidden;
            this.feedbackMsgBlock.Visibility = Visibility.Visible;
            this.pgrRefresh.Visibility = Visibility.Hidden;
            if (isSending == false)
            {
                this.feedbackMsg.Text = "សូមអរគុណចំពោះការផ្ដល់មតិ";
                btFeedbackRefresh.Visibility = Visibility.Hidden;
                this.txtComment.Text = "";
                // In contact mode the subject is cleared along with the comment; in report mode it
                // keeps the shown word. btsend_Click disabled txtWord in both, so the mode is read
                // from wordLable.
                if (this.wordLable.Text != "ពាក្យ")
                {
                    this.txtWord.Text = "";
                }

            }
            else
            {
                // Reset here so that opening the form later resets its fields rather than only
                // reopening it.
                isSending = false;
                btFeedbackRefresh.Visibility = Visibility.Visible;
                this.feedbackMsg.Text = "ការរាយការណ៍បរាជ័យ\nសូមពិនិត្យការតភ្ជាប់ប្រព័ន្ធអ៊ីនធឺណិតរបស់លោកអ្នក";
            }
        }

        private void btFeedbackBack_Click(object sender, RoutedEventArgs e)
        {
            // Returns from the result message to the form with its inputs enabled. Report mode is
            // recognised by the title set in btFeedback_Click.
            pgrSend.Visibility = Visibility.Hidden;
            this.feedbackMsgBlock.Visibility = Visibility.Hidden;
            this.feedbackBlock.Visibility = Visibility.Visible;
            btsend.IsEnabled = btCancel.IsEnabled = txtEmail.IsEnabled = txtUsername.IsEnabled = txtComment.IsEnabled = true;
            if (feedbackTitle.Text == "របាយការណ៍")
            {
                txtWord.IsEnabled = false;
            }
            else
            {
                txtWord.IsEnabled = true;
            }
        }

        private void btFeedbackRefresh_Click(object sender, RoutedEventArgs e)
        {
            // A retry resends the boxes' current contents, and send hides the spinner again when
            // it finishes.
            pgrRefresh.Visibility = Visibility.Visible;
            this.send();
        }

        private void listMenu_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focusing the main menu closes the feedback panel through the cancel handler.
            btCancel_Click(new object(), new RoutedEventArgs());
        }
        #endregion

        #region Add && Remove Placeholder
        /// <summary>
        /// Placeholder state lives in Tag: Placeholder while the hint text is shown, Text once the
        /// user starts editing. btsend_Click treats Placeholder as empty.
        /// </summary>
        public void RemoveText(object sender)
        {
            TextBox txtInput = sender as TextBox;
            String sTag = (String)txtInput.Tag;
            if (sTag == "Placeholder")
            {
                txtInput.Text = "";
                txtInput.Tag = "Text";
                txtInput.Foreground = new SolidColorBrush(Colors.Black);
            }
        }
        /// <summary>
        /// Puts the hint back only when the box is blank or whitespace, so typed text is never
        /// replaced.
        /// </summary>
        public void AddText(object sender, string text)
        {
            TextBox txtInput = sender as TextBox;
            if (String.IsNullOrWhiteSpace(txtInput.Text))
            {
                txtInput.Text = text;
                txtInput.Foreground = new SolidColorBrush(Colors.Gray);
                txtInput.Tag = "Placeholder";
            }
        }
        #endregion  

        private void txtUsername_GotFocus(object sender, RoutedEventArgs e)
        {
            RemoveText(sender);
        }

        private void txtUsername_LostFocus(object sender, RoutedEventArgs e)
        {
            AddText(sender, "ឈ្មោះ");
        }

        private void txtEmail_LostFocus(object sender, RoutedEventArgs e)
        {
            AddText(sender, "សារអេឡិចត្រូនិច");
        }

        private void txtEmail_GotFocus(object sender, RoutedEventArgs e)
        {
            RemoveText(sender);
        }

        private void txtComment_LostFocus(object sender, RoutedEventArgs e)
        {
            AddText(sender, "ពណ៌នាកំហុសនៅទីនេះ");
        }

        private void txtComment_GotFocus(object sender, RoutedEventArgs e)
        {
            RemoveText(sender);
        }

        #region For Khmer TextBox
        /// <summary>
        /// Gets the char that represents the specified Key
        /// </summary>
        public static char GetCharFromKey(Key key)
        {
            // Returns a space when the key produces no character, which is when ToUnicode reports
            // 0 or -1. When it produces one or more characters, only the first is returned.
            char ch = ' ';

            int virtualKey = KeyInterop.VirtualKeyFromKey(key);
            byte[] keyboardState = new byte[256];
            // The current keyboard state supplies Shift and the other modifiers, so the result
            // matches what the active layout would type.
            GetKeyboardState(keyboardState);
               

            uint scanCode = MapVirtualKey((uint)virtualKey, MapType.MAPVK_VK_TO_VSC);
            // Capacity 2 is the buffer length passed to ToUnicode.
            StringBuilder stringBuilder = new StringBuilder(2);

            int result = ToUnicode((uint)virtualKey, scanCode, keyboardState, stringBuilder, stringBuilder.Capacity, 0);
            switch (result)
            {
                case 1:
                    {
                        ch = stringBuilder[0];
                        break;
                    }
                case -1:
                    break;
                case 0:
                    break;
                default:
                    {
                        ch = stringBuilder[0];
                        break;
                    }
            }
            return ch;
        }

        private void txtSearch_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var a = GetCharFromKey(e.Key);
            // When the key produces this one character, it is appended at the end of the text
            // rather than at the caret. The event is then marked handled so the box does not also
            // receive the key.
            if(a == '\u17d2')
            {
                txtSearch.Text += a.ToString();
                txtSearch.SelectionStart = txtSearch.Text.Length;
                e.Handled = true;
            }
            // Down is passed straight to txtSearch_KeyDown, which selects and focuses the first
            // word.
            if(e.IsDown && e.Key == Key.Down)
            {
                txtSearch_KeyDown(sender, e);
            }
        }

        private void listWord_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Up on the first word hands focus back to the search box, the reverse of Down there.
            if (e.IsDown && e.Key == Key.Up)
            {
                if (listWord.SelectedIndex == 0)
                {
                    txtSearch.Focus();
                    e.Handled = true;
                }
            }
        }

        private void txtUsername_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var a = GetCharFromKey(e.Key);
            // Same handling of that character as in txtSearch_PreviewKeyDown, here for the
            // feedback name box; the word and comment boxes below do the same.
            if (a == '\u17d2')
            {
                txtUsername.Text += a.ToString();
                txtUsername.SelectionStart = txtUsername.Text.Length;
                e.Handled = true;
            }
        }
        private void txtWord_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var a = GetCharFromKey(e.Key);
            if (a == '\u17d2')
            {
                txtWord.Text += a.ToString();
                txtWord.SelectionStart = txtWord.Text.Length;
                e.Handled = true;
            }
        }
        private void txtComment_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var a = GetCharFromKey(e.Key);
            if (a == '\u17d2')
            {
                txtComment.Text += a.ToString();
                txtComment.SelectionStart = txtComment.Text.Length;
                e.Handled = true;
            }
        }
        #endregion

        private void txtdefinition_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click selects a word, and the option panel opens for it.
            if (txtdefinition.Selection.Text.Length > 0)
            {
                (Resources["open"] as Storyboard).Begin();
                isShowingSelectOption = true;
            }
        }

        private void moreMenuFrame_GotFocus(object sender, RoutedEventArgs e)
        {
            // Runs when the frame gains focus while the contact entry, position 6, is selected in
            // the more menu. It closes the feedback panel and moves the list selection back to the
            // page the frame is showing, so the item highlight matches.
            if(listMoreMenu.SelectedIndex == 6 && listMenu.SelectedIndex == 3)
            {
                imgContact.Visibility = Visibility.Visible;
                imgContactSelected.Visibility = Visibility.Hidden;
                btCancel_Click(new object(), new RoutedEventArgs());
                Type currentPageType = moreMenuFrame.Content.GetType();
                // The handler is detached while the index is set, so the change does not navigate
                // again.
                this.listMoreMenu.SelectionChanged -= new System.Windows.Controls.SelectionChangedEventHandler(this.listMoreMenu_SelectionChanged);
                // Only these six page names are matched. AboutProgram has no case, so the
                // selection stays on the contact entry.
                switch (currentPageType.Name)
                {
                    case "Introduction":
                        listMoreMenu.SelectedIndex = 0;
                        imgIntroSelected.Visibility = Visibility.Visible;
                        imgIntro.Visibility = Visibility.Hidden;
                        break;
                    case "About":
                        listMoreMenu.SelectedIndex = 1;
                        imgAboutSelected.Visibility = Visibility.Visible;
                        imgAbout.Visibility = Visibility.Hidden;
                        break;
                    case "Keyword":
                        listMoreMenu.SelectedIndex = 2;
                        imgKeywordSelected.Visibility = Visibility.Visible;
                        imgKeyword.Visibility = Visibility.Hidden;
                        break;
                    case "Letter":
                        listMoreMenu.SelectedIndex = 3;
                        imgSrakSelected.Visibility = Visibility.Visible;
                        imgSrak.Visibility = Visibility.Hidden;
                        break;
                    case "Help":
                        listMoreMenu.SelectedIndex = 4;
                        imgHelpSelected.Visibility = Visibility.Visible;
                        imgHelp.Visibility = Visibility.Hidden;
                        break;
                    case "Team":
                        listMoreMenu.SelectedIndex = 5;
                        imgTeamSelected.Visibility = Visibility.Visible;
                        imgTeam.Visibility = Visibility.Hidden;
                        break;
                }
                this.listMoreMenu.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.listMoreMenu_SelectionChanged);
            }
            
        }
    }
}
