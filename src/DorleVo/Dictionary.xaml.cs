/*
 * Shows a searchable word list beside a definition pane. Both read lexical entries, senses,
 * synsets and statements through an Entity Framework context. Page_Loaded creates the context and
 * loads every written form. Typing in the search box restarts a short countdown, after which
 * search runs a ranked SQL query, and selecting a list item renders its entries through
 * show_definition. Both database paths run on worker threads, take turns on contextLock, and apply
 * results through the Dispatcher only if the search text and menu are unchanged. History and
 * bookmarks are StringListFile lists, a back stack returns from words opened out of a definition,
 * and a feedback form posts JSON to a web endpoint.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Linq;
using System.Runtime.InteropServices;
using DorleVo.Helper;
using System.Dynamic;
using System.Text;
using System.Diagnostics;

namespace DorleVo
{
    public partial class Dictionary : Page
    {
        /// <summary>
        /// Win32 ToUnicode, used together with GetKeyboardState and MapVirtualKey in GetCharFromKey
        /// to turn a WPF key into the character the active layout would type for it.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int ToUnicode(uint wVirtKey, uint wScanCode, byte[] lpKeyState, [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pwszBuff, int cchBuff, uint wFlags);

        [DllImport("user32.dll")]
        public static extern bool GetKeyboardState(byte[] lpKeyState);

        [DllImport("user32.dll")]
        public static extern uint MapVirtualKey(uint uCode, MapType uMapType);

        /// <summary>
        /// Translation modes for MapVirtualKey; GetCharFromKey uses only MAPVK_VK_TO_VSC, to get
        /// the scan code that ToUnicode needs.
        /// </summary>
        public enum MapType : uint
        {
            MAPVK_VK_TO_VSC = 0,
            MAPVK_VSC_TO_VK = 1,
            MAPVK_VK_TO_CHAR = 2,
            MAPVK_VSC_TO_VK_EX = 3,
        }

        #region Properties
        /// <summary>
        /// Assigned on a worker thread in Page_Loaded and null until then. A search or
        /// show_definition that runs earlier fails inside its try block and is caught.
        /// </summary>
        private WordContext Context;
        /// <summary>
        /// Context is not thread-safe: search and show_definition take this before using it.
        /// </summary>
        private readonly SemaphoreSlim contextLock = new SemaphoreSlim(1);
        /// <summary>
        /// Items bound to listWord. Some paths replace it with a new collection and must then
        /// reassign listWord.ItemsSource; others Clear or Add in place and rely on its change
        /// notification.
        /// </summary>
        private ObservableCollection<string> wordsItemsSourse;
        /// <summary>
        /// Every distinct written form in the database, refilled on each Page_Loaded. It backs the
        /// unfiltered list, the total count, and the exact-match checks in the selection popup and
        /// on Enter.
        /// </summary>
        private List<string> Lexicalentries;
        /// <summary>
        /// Back stack of words that were showing when another word was opened from selected
        /// definition text. btBackWord_Click pops the last element, and any list selection clears
        /// it.
        /// </summary>
        private ObservableCollection<string> oldWord;
        /// <summary>
        /// Selected definition text with line breaks removed and trimmed, used to look a word up or
        /// to search for it.
        /// </summary>
        private string selectedWord = "";  

        /// <summary>
        /// Raw definition-pane selection, copied unchanged by btcopy_Click.
        /// </summary>
        private string selectedText = "";
        /// <summary>
        /// Set at the start of send. It is cleared inside the request task only on a JSON 200
        /// response, otherwise after the failure message is shown. While it is set, opening the
        /// feedback form only replays the open animation.
        /// </summary>
        private bool isSending = false;
        /// <summary>
        /// True while the pointer is over the selection popup, so txtdefinition_LostFocus keeps the
        /// selection that the popup buttons read.
        /// </summary>
        private bool isSelectOptionHover = false;
        /// <summary>
        /// Records whether the popup's open storyboard has run, so it is begun once per showing;
        /// each close path resets it.
        /// </summary>
        private bool isShowingSelectOption = false;

        /// <summary>
        /// Word currently rendered in the definition pane, emptied by the Enter not-found path.
        /// Bookmark, report, resize and back-stack code act on it.
        /// </summary>
        private string showingWord = "";
        /// <summary>
        /// Debounce countdown in milliseconds. txtSearch_TextChanged sets it to 500, and
        /// DelayBeforeSearchingTask subtracts 100 per tick until it is no longer positive.
        /// </summary>
        private int timer = 0;
        /// <summary>
        /// Font size step from 0 to 9, saved in settings; show_definition adds twice this value to
        /// every font size.
        /// </summary>
        private int sizeIndex = 0;
        /// <summary>
        /// Last page created for the more menu. The contact entry creates none, so this keeps the
        /// previous page.
        /// </summary>
        private Page newPage;
        #endregion
        /// <summary>
        /// Words viewed recently; show_definition updates it only when recording is on.
        /// </summary>
        private StringListFile histories = new StringListFile("history.dat", '$', 30);
        /// <summary>
        /// Bookmarked words, toggled by btBookmark_Click and listed under menu index 1.
        /// </summary>
        private StringListFile remembers = new StringListFile("remember.dat", '$', 100);


        #region Constructor
        /// <summary>
        /// Creates the collections before any event can touch them; Context stays null and
        /// Lexicalentries empty until Page_Loaded.
        /// </summary>
        public Dictionary()
        {
            InitializeComponent();
            wordsItemsSourse = new ObservableCollection<string>();
            Lexicalentries = new List<string>();
            oldWord = new ObservableCollection<string>();
        }
        #endregion
        #region Window Events
        /// <summary>
        /// Three width bands. Below 1000 the menu column shrinks to 42 px; from 1000 up to 1400 the
        /// words column is 290 and the menu 260; at 1400 and above the words column widens to 310.
        /// For example, a width of 1200 gives 290 and 260.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Change size of word and menu area if window size get changed
            if (e.NewSize.Width < 1000)
            {
                cMenu.Width = new GridLength(42, GridUnitType.Pixel);
                cWords.Width = new GridLength(290, GridUnitType.Pixel);
            }
            else if (e.NewSize.Width < 1400) {
                cWords.Width = new GridLength(290, GridUnitType.Pixel);
                cMenu.Width = new GridLength(260, GridUnitType.Pixel);
            }
            else
            {
                cWords.Width = new GridLength(310, GridUnitType.Pixel);
                cMenu.Width = new GridLength(260, GridUnitType.Pixel);
            }
            
            //Handle when oldWord be change, attached once however often the size changes
            oldWord.CollectionChanged -= OldWord_CollectionChanged;
            // The handler is attached here, so the back button follows oldWord only from the first
            // size change onward.
            oldWord.CollectionChanged += OldWord_CollectionChanged;
        }

        /// <summary>
        /// Enables the back button exactly when the back stack holds at least one word.
        /// </summary>
        private void OldWord_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (oldWord.Count == 0)
            {
                btBackWord.IsEnabled = false;
            }
            else {
                btBackWord.IsEnabled = true;
            }
        }

        /// <summary>
        /// Menu index 0 is search, 1 bookmarks, 2 history and 3 the more menu. Each case sets the
        /// search row height, which panes are visible, and what the word list holds.
        /// </summary>
        private void listMenu_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Change Right Pane when selection change in menu area
            switch ((sender as ListBox).SelectedIndex)
            {
                case 0:
                    cSearchBlock.Height = new GridLength(40, GridUnitType.Pixel);
                    searchBlock.Visibility = Visibility.Visible;
                    listMoreMenu.Visibility = Visibility.Collapsed;
                    definitionBlock.Visibility = Visibility.Visible;
                    //focus and move the cursor to the end of line
                    txtSearch.Focus();
                    messageEmpty.Visibility = Visibility.Collapsed;
                    if (txtSearch.Text.Length > 0) // Search by search keys
                    {
                        // Clear old result after change search keys
                        wordsItemsSourse.Clear();
                        // Setting the text to empty and back fires TextChanged twice. That
                        // restarts the debounce, so search reruns for the same text into the
                        // cleared list.
                        string temp = txtSearch.Text;
                        txtSearch.Text = "";
                        txtSearch.Text = temp;
                        txtSearch.SelectionStart = txtSearch.Text.Length;
                    }
                    else //Show All items when search key is empty
                    {
                        // Empty search text: with no entries loaded the empty-list message
                        // replaces the list, otherwise the full word list comes back.
                        if (Lexicalentries.Count == 0)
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
                            wordsItemsSourse.Clear();
                            return;
                        }
                        //Return to all lexical
                        wordsItemsSourse = new ObservableCollection<string>(Lexicalentries);
                        // A fresh collection is built from Lexicalentries, so the ItemsSource has
                        // to be bound again.
                        listWord.ItemsSource = wordsItemsSourse;
                    }
                    break;
                case 2:
                    cSearchBlock.Height = new GridLength(0, GridUnitType.Pixel);
                    listMoreMenu.Visibility = Visibility.Collapsed;
                    definitionBlock.Visibility = Visibility.Visible;
                    // History view. When empty it shows the message and clears the list. Otherwise
                    // it rebuilds the list from histories and selects the first item, which
                    // listWord_SelectionChanged then shows with recording on.
                    if (histories.Count == 0) // check if list is empty
                    {
                        messageEmpty.Text = "បញ្ជីទទេ";
                        messageEmpty.Visibility = Visibility.Visible;
                        // Clear old lexical from other menu
                        wordsItemsSourse.Clear();
                    }
                    else //Update Menu List BY histories
                    {
                        //Set list if not empty
                        messageEmpty.Visibility = Visibility.Collapsed;
                        // Set word from hitories to words menu
                        wordsItemsSourse = new ObservableCollection<string>((List<string>)histories);
                        // Assign list in menu to listbox datasourse
                        listWord.ItemsSource = wordsItemsSourse;
                        // Set first item is selected whenever data list is changed.
                        listWord.SelectedIndex = 0;
                        // Forces a synchronous layout pass so the newly bound list and its
                        // selection are laid out at once.
                        listWord.UpdateLayout();
                    }
                    searchBlock.Visibility = Visibility.Collapsed;
                    break;
                case 1:
                    cSearchBlock.Height = new GridLength(0, GridUnitType.Pixel);
                    listMoreMenu.Visibility = Visibility.Collapsed;
                    definitionBlock.Visibility = Visibility.Visible;
                    // Bookmark view, the same pattern as history but fed from remembers.
                    if (remembers.Count == 0) // check if list is empty
                    {
                        messageEmpty.Text = "បញ្ជីទទេ";
                        messageEmpty.Visibility = Visibility.Visible;
                        // Clear old lexical from other menu
                        wordsItemsSourse.Clear();
                    }
                    else // Update Menu List By remember
                    {
                        // Set not visible if list is not empty
                        messageEmpty.Visibility = Visibility.Collapsed;

                        // Set word from remembers to words menu
                        wordsItemsSourse = new ObservableCollection<string>((List<string>)remembers);
                        // Assign list in menu to listbox datasourse
                        listWord.ItemsSource = wordsItemsSourse;
                        // Set first item is selected whenever data list is changed.
                        listWord.SelectedIndex = 0;
                        listWord.UpdateLayout();
                    }
                    searchBlock.Visibility = Visibility.Collapsed;

                    break;
                // More menu: hides the search and definition panes and selects its first entry.
                // When the entry was different before, that fires listMoreMenu_SelectionChanged
                // and navigates the frame.
                case 3:
                    cSearchBlock.Height = new GridLength(0, GridUnitType.Pixel);
                    listMoreMenu.Visibility = Visibility.Visible;
                    searchBlock.Visibility = Visibility.Collapsed;
                    definitionBlock.Visibility = Visibility.Collapsed;
                    listMoreMenu.SelectedIndex = 0;
                    listMoreMenu.UpdateLayout();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Runs the debounce loop on a worker thread, sleeping 100 ms and subtracting 100 from
        /// timer until it is no longer positive, so search runs about 500 ms after the last
        /// keystroke. Example: keys at 0 ms and 300 ms reset timer to 500 the second time, so the
        /// loop ends near 800 ms. The code after await resumes on the calling UI thread.
        /// </summary>
        async Task DelayBeforeSearchingTask()
        {
            await Task.Run(() =>
            {
                do
                {
                    Task.Delay(100).Wait();
                    Interlocked.Add(ref timer, -100);
                }
                while (timer > 0);
            });

            search();
            listWord.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Auto);
        }


        /// <summary>
        /// Starts a countdown task only when none is running, that is when timer is not positive.
        /// Later keystrokes just reset timer to 500 and extend the running one.
        /// </summary>
        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (timer <= 0) {
                DelayBeforeSearchingTask();
            }
            timer = 500;
        }

        /// <summary>
        /// A limit of 0 means 20000 rows. An offset above 0 appends a further page instead of
        /// replacing the list. Empty text restores the full list, but only for the first page.
        /// </summary>
        async void search(int limit = 0, int offset = 0)
        {
            // Captures the text once so it can be compared with the box when results return; rows
            // for text that has since changed are dropped.
            string search = txtSearch.Text;
            if (limit == 0)
                limit = 20000;
            if (search.Length > 0) {
                await Task.Run(async () =>
                {
                    await contextLock.WaitAsync();
                    try
                    {
                        // Builds a subsequence pattern with a wildcard around each character: for
                        // "abc", temp becomes "%a%b%c%".
                        string temp = "%";
                        for (int i = 0; i < search.Length; i++)
                        {
                            temp += search[i] + "%";
                        }
                        // Unions five lookups: exact match, prefix, substring, the subsequence
                        // pattern (only for two or more characters), and words whose synset
                        // definition or statement example contains the text. It then keeps
                        // DISTINCT written forms under LIMIT and OFFSET. FromSqlRaw sends the {n}
                        // placeholders as parameters; for one character, {3} is an empty string
                        // that no clause uses.
                        var resultlexical = await Context.Lexicalentry.FromSqlRaw(@"SELECT DISTINCT writtenForm
                            FROM (SELECT writtenForm
                            FROM lexicalentry 
                            WHERE writtenForm = {0} GROUP By writtenForm UNION ALL SELECT writtenForm
                            FROM lexicalentry 
                            WHERE writtenForm LIKE {1} GROUP By writtenForm UNION ALL SELECT writtenForm
                            FROM lexicalentry 
                            WHERE writtenForm LIKE {2} GROUP By writtenForm " + (search.Length > 1 ? "UNION ALL SELECT writtenForm FROM lexicalentry WHERE writtenForm LIKE {3} GROUP By writtenForm " : "") + @"UNION ALL SELECT writtenForm
					        FROM lexicalentry 
					        INNER JOIN sense on lexicalentry.id = sense.lexicalEntryId 
					        INNER JOIN synset ON sense.synsetid = synset.id 
                            INNER JOIN statement ON synset.id = statement.synsetid 
					        WHERE synset.definition LIKE {4} OR statement.example LIKE {5} GROUP BY writtenForm) LIMIT {6} OFFSET {7} 
                            ", search, search + "%", "%" + search + "%", (search.Length > 1 ? temp : ""), "%" + search + "%", "%" + search + "%", limit, offset)
                        .Select(lex => lex.writtenForm)
                        .ToListAsync();

                        Dispatcher.Invoke(() =>
                        {
                            //Check if txtsearch is not chaage
                            if (search == txtSearch.Text && listMenu.SelectedIndex == 0)
                            {
                                // A first page (offset 0) replaces the list; later pages are
                                // appended after it.
                                if (offset == 0)
                                    wordsItemsSourse.Clear();
                                foreach (string lex in resultlexical)
                                {
                                    wordsItemsSourse.Add(lex);
                                }
                            }
                        });
                    }
                    catch (Exception)
                    {
                        // A failed query leaves no list that seems to match the text.
                        Dispatcher.Invoke(() =>
                        {
                            // The same staleness check applies on failure, so a failed query for
                            // old text does not clear a newer list.
                            if (search == txtSearch.Text && listMenu.SelectedIndex == 0)
                                wordsItemsSourse.Clear();
                        });
                    }
                    finally
                    {
                        contextLock.Release();
                    }
                });
            }
            else if (offset == 0)
            {
                wordsItemsSourse = new ObservableCollection<string>(Lexicalentries);
                listWord.ItemsSource = wordsItemsSourse;
            }
            //Show Message empty if wordlist is empty
            if (wordsItemsSourse.Count == 0)
            {
                // The first message is used only for non-empty text in the search view, the second
                // in every other case; these are the same strings listMenu_SelectionChanged uses.
                if (txtSearch.Text.Length > 0 && listMenu.SelectedIndex == 0)
                {
                    messageEmpty.Text = "កម្មវិធីពុំអាចស្វែងរកឃើញនូវពាក្យនេះទេ";
                }
                else
                {
                    messageEmpty.Text = "បញ្ជីទទេ";
                }

                messageEmpty.Visibility = Visibility.Visible;
            }
            else if (messageEmpty.Visibility == Visibility.Visible) {
                messageEmpty.Visibility = Visibility.Collapsed;
            }
            // Scrolls back to the top after each search so a new result set starts at its first
            // item.
            if (listWord.Items.Count > 0)
            {
                listWord.ScrollIntoView(listWord.Items[0]);
            }
        }

        /// <summary>
        /// Renders the word's entries into txtdefinition. isRecord false is used for re-renders
        /// (font size, back, startup) so history is not reordered. size is the step index and is
        /// doubled into extra points: size 3 adds 6, giving a 36-point title and 24-point
        /// definitions.
        /// </summary>
        private async void show_definition(string word, bool isRecord = true, double size = 0)
        {
            //Set size of definition paragraph
            size *= 2;

            //Set for sliding action of definition paragraph
            txtdefinition.Focusable = true;
            // Together with the line above, undoes the non-focusable, arrow-cursor state that the
            // Enter not-found path in txtSearch_KeyDown sets.
            txtdefinition.Cursor = null;

            // Updated before the query finishes, so bookmark and report actions use the requested
            // word even while it is loading.
            showingWord = word;

            //Initialize First Poisition of Scrollviewer
            scrDefinition.ScrollToHome();

            //Check if word is not empty
            //Check wheather is only show defination for testing or not
            if (!word.Equals("") & isRecord)
            {
                //Check if word is already in the history
                if (histories.Contains(word))
                {
                    // A word already in history is moved to the front rather than added twice.
                    histories.MoveToFirst(word);
                }
                else
                {
                    histories.Add(word);

                }
            }



            //Chech if word in the remember list than check the remember button
            if (remembers.Contains(word))
            {
                // The bookmark toggle reflects remembers at call time, before the definition has
                // loaded.
                btBookmark.IsChecked = true;
            }
            else
            {
                btBookmark.IsChecked = false;
            }
            // The query runs on a worker thread under contextLock, and the document is rebuilt on
            // the UI thread via Dispatcher.Invoke. Any exception, including one from a null
            // Context, is swallowed.
            await Task.Run(async () =>
            {
                await contextLock.WaitAsync();
                try
                {
                    //Find Definition from the database
                    var definition = await Context.Lexicalentry
                    .Join(
                Context.Sense,
                lexical => lexical.id,
                sense => sense.lexicalEntryId,
                (lexical, sense) => new { lexical, sense }
            )
            .Join(
                Context.Synset,
                ls => ls.sense.synsetid,
                synset => synset.id,
                (ls, synset) => new { ls.lexical, ls.sense, synset }
            )
            .Join(
                Context.Statement,
                lss => lss.synset.id,
                statement => statement.synsetId,
                (lss, statement) => new { lss.lexical, lss.sense, lss.synset, statement }
            ).Where(
                    def =>
                    def.lexical.writtenForm == word
                    )
                    .ToListAsync();
                    // Rendering works from the flat joined rows, one per entry, sense, synset and
                    // statement combination, so each level below deduplicates with GroupBy.
                    Dispatcher.Invoke(() =>
                    {
                        //show in txtdefinition box
                        txtdefinition.Document.Blocks.Clear();

                        //clear old txtComment
                        txtComment.Text = "";

                        //Show Word on the top
                        Paragraph paragraph = new Paragraph();
                        // Title run at 30 points plus the size offset.
                        paragraph.Margin = new Thickness(0);
                        Run run = new Run();
                        run.FontSize = 30 + size;
                        run.Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
                        run.Text = word;
                        paragraph.Inlines.Add(run);
                        txtdefinition.Document.Blocks.Add(paragraph);

                        //Show pronunciation
                        if (definition.FirstOrDefault()?.lexical.pronunciation.Length > 0)
                        {
                            // The pronunciation comes from the first row only and is shown in
                            // parentheses. With no rows, FirstOrDefault is null, the comparison
                            // above is false, and this block is skipped.
                            Paragraph pronunciationParagraph = new Paragraph();
                            pronunciationParagraph.Margin = new Thickness(0);
                            Run pronunciationRun = new Run();
                            pronunciationRun.FontSize = 18 + size;
                            pronunciationRun.Text = word;
                            pronunciationRun.Foreground = new SolidColorBrush(Color.FromArgb(255, 93, 93, 93));
                            pronunciationRun.Text = "(" + definition.FirstOrDefault().lexical.pronunciation + ")";
                            pronunciationParagraph.Inlines.Add(pronunciationRun);
                            txtdefinition.Document.Blocks.Add(pronunciationParagraph);
                        }

                        // Show definition
                        foreach (var lexical in definition.GroupBy(def => def.lexical.id).Select(grp => grp.First()).Select(def => def.lexical))
                        {
                            //Show Phart of speech
                            if (lexical.partOfSpeech != "")
                            {
                                // Each distinct lexical entry id under the same written form gets
                                // its own part-of-speech heading; an empty part of speech gets no
                                // heading.
                                Paragraph partOfSpeechParagraph = new Paragraph();
                                partOfSpeechParagraph.Margin = new Thickness(0, 15, 0, 5);
                                Run partOfSpeechRun = new Run();
                                partOfSpeechRun.FontSize = 18 + size;
                                partOfSpeechRun.Foreground = new SolidColorBrush(Color.FromArgb(255, 211, 12, 12));
                                // partOfSpeechConvert expands the stored code, and codes it does
                                // not know are shown as stored.
                                partOfSpeechRun.Text = partOfSpeechConvert(lexical.partOfSpeech);
                                partOfSpeechParagraph.Inlines.Add(partOfSpeechRun);
                                txtdefinition.Document.Blocks.Add(partOfSpeechParagraph);
                            }
                            // Add Senses of each Part of speech
                            // The rows repeat each sense and synset once per statement, so each is
                            // taken once.
                            foreach (var sen in definition.Where(def => def.lexical.id == lexical.id).GroupBy(def => def.sense.id).Select(grp => grp.First()).Select(def => def.sense))
                            {
                                //Add definition of each sense
                                foreach (var syn in definition.Where(def => def.synset.id == sen.synsetid
                                                                    && def.lexical.id == lexical.id).GroupBy(def => def.synset.id).Select(grp => grp.First()).Select(def => def.synset))
                                {
                                    //Show defintion
                                    Paragraph definitionParagraph = new Paragraph();
                                    // Highlighting applies only when all these hold: the search
                                    // view is shown, the search text is non-empty, a list word is
                                    // selected that differs from the search text, and the
                                    // definition contains the text ignoring case. Otherwise the
                                    // definition becomes one plain run.
                                    definitionParagraph.Margin = new Thickness(0, 5, 0, 7);
                                    //Set highlight of keyword in definition
                                    if (listMenu.SelectedIndex == 0 && txtSearch.Text.Length > 0 && listWord.SelectedItem != null && listWord.SelectedItem as string != txtSearch.Text && syn.definition.ToLower().Contains(txtSearch.Text.ToLower()))
                                    {
                                        // Splits the text around each case-insensitive match: text
                                        // before a match becomes a plain run, the match gets the
                                        // highlight background, and the rest is scanned again.
                                        // Example: "abcab" with search "ab" gives highlighted
                                        // "ab", plain "c", highlighted "ab"; then the empty
                                        // remainder ends the loop.
                                        var temp = syn.definition;
                                        while (true)
                                        {
                                            try
                                            {
                                                if (temp.Length > 0)
                                                {
                                                    //Continue comparing
                                                    if (temp.ToLower().Contains(txtSearch.Text.ToLower()))
                                                    {
                                                        int findIndex = temp.ToLower().IndexOf(txtSearch.Text.ToLower());
                                                        Run definitionRun = new Run();
                                                        // A match at index 0 adds no leading run, so no
                                                        // empty run is created.
                                                        if (findIndex > 0)
                                                        {


                                                            definitionRun.FontSize = 18 + size;
                                                            definitionRun.Text = temp.Substring(0, findIndex);
                                                            definitionRun.Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
                                                            definitionParagraph.Inlines.Add(definitionRun);
                                                        }

                                                        definitionRun = new Run();
                                                        definitionRun.FontSize = 18 + size;
                                                        // The highlighted piece is cut from the original
                                                        // text, so it keeps its own letter case even though
                                                        // matching ignored case.
                                                        definitionRun.Text = temp.Substring(findIndex, txtSearch.Text.Length);
                                                        definitionRun.Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
                                                        definitionRun.Background = new SolidColorBrush(Color.FromArgb(255, 234, 186, 95));
                                                        definitionParagraph.Inlines.Add(definitionRun);

                                                        // Continues after the match. Any exception from the
                                                        // substring calls ends the loop, keeping the runs
                                                        // added so far.
                                                        temp = temp.Substring(findIndex + txtSearch.Text.Length);

                                                    }
                                                    else
                                                    {
                                                        // No further match: the remainder becomes the last
                                                        // plain run, and emptying temp ends the loop on the
                                                        // next pass.
                                                        Run definitionRun = new Run();
                                                        definitionRun.FontSize = 18 + size;
                                                        definitionRun.Text = temp;
                                                        definitionRun.Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
                                                        definitionParagraph.Inlines.Add(definitionRun);
                                                        temp = "";
                                                    }
                                                }
                                                else
                                                {
                                                    break;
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
                                        // Unhighlighted definition, black, at 18 points plus the
                                        // offset.
                                        Run definitionRun = new Run();
                                        definitionRun.FontSize = 18 + size;
                                        definitionRun.Text = syn.definition;
                                        definitionRun.Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
                                        definitionParagraph.Inlines.Add(definitionRun);
                                    }

                                    //Show statement
                                    foreach (var statement in definition.Where(def => def.statement.synsetId == syn.id
                                                                    && def.lexical.id == lexical.id).Select(def => def.statement))
                                    {
                                        // Examples for this synset and entry follow the definition
                                        // in the same paragraph, each after a line break, in blue
                                        // at 15 points plus the offset; empty examples are
                                        // skipped.
                                        if (statement.example != "")
                                        {


                                            definitionParagraph.Inlines.Add(new LineBreak());
                                            //Set highlight of keyword in example
                                            if (listMenu.SelectedIndex == 0 && txtSearch.Text.Length > 0 && listWord.SelectedItem != null && listWord.SelectedItem as string != txtSearch.Text && statement.example.ToLower().Contains(txtSearch.Text.ToLower()))
                                            {
                                                // Same split-and-highlight loop as for the
                                                // definition, applied to the example text.
                                                var temp = statement.example;
                                                while (true)
                                                {
                                                    try
                                                    {
                                                        if (temp.Length > 0)
                                                        {
                                                            if (temp.ToLower().Contains(txtSearch.Text.ToLower()))
                                                            {
                                                                int findIndex = temp.ToLower().IndexOf(txtSearch.Text.ToLower());
                                                                Run exampleRun = new Run();


                                                                if (findIndex > 0)
                                                                {

                                                                    exampleRun.FontSize = 15 + size;
                                                                    exampleRun.Foreground = new SolidColorBrush(Color.FromArgb(255, 5, 58, 192));
                                                                    exampleRun.Text = temp.Substring(0, findIndex);
                                                                    definitionParagraph.Inlines.Add(exampleRun);
                                                                }

                                                                exampleRun = new Run();
                                                                exampleRun.FontSize = 15 + size;
                                                                exampleRun.Foreground = new SolidColorBrush(Color.FromArgb(255, 5, 58, 192));
                                                                exampleRun.Background = new SolidColorBrush(Color.FromArgb(255, 234, 186, 95));
                                                                exampleRun.Text = temp.Substring(findIndex, txtSearch.Text.Length);
                                                                definitionParagraph.Inlines.Add(exampleRun);

                                                                temp = temp.Substring(findIndex + txtSearch.Text.Length);

                                                            }
                                                            else
                                                            {
                                                                Run exampleRun = new Run();
                                                                exampleRun.FontSize = 15 + size;
                                                                exampleRun.Foreground = new SolidColorBrush(Color.FromArgb(255, 5, 58, 192));
                                                                exampleRun.Text = temp;
                                                                definitionParagraph.Inlines.Add(exampleRun);
                                                                temp = "";
                                                            }
                                                        }
                                                        else
                                                        {
                                                            break;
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
                                                // Plain example run when no highlight applies.
                                                Run exampleRun = new Run();
                                                exampleRun.FontSize = 15 + size;
                                                exampleRun.Foreground = new SolidColorBrush(Color.FromArgb(255, 5, 58, 192));
                                                exampleRun.Text = statement.example;
                                                definitionParagraph.Inlines.Add(exampleRun);
                                            }
                                        }

                                    }

                                    txtdefinition.Document.Blocks.Add(definitionParagraph);
                                    // The option bar is shown once at least one definition
                                    // paragraph has been rendered.
                                    option.Visibility = Visibility.Visible;
                                }
                            }
                        }
                    });

                }
                catch (Exception)
                {
                }
                finally
                {
                    contextLock.Release();
                }
            });
        }
        #endregion
        #region More Menu Events
        /// <summary>
        /// Maps a more-menu index to a page and ignores deselection (-1). Index 6 opens the contact
        /// form and leaves newPage unchanged, so the frame navigates again to the previous page
        /// behind the form.
        /// </summary>
        private void listMoreMenu_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (listMoreMenu.SelectedIndex != -1)
            {
                switch (listMoreMenu.SelectedIndex)
                {
                    case 0:
                        newPage = new Introduction();
                        break;
                    case 1:
                        newPage = new About();
                        break;
                    case 5:
                        newPage = new Team();
                        break;
                    case 4:
                        newPage = new Help();
                        break;
                    case 2:
                        newPage = new Keyword();
                        break;
                    case 3:
                        newPage = new Letter();
                        break;
                    case 6:
                        openContact();
                        break;
                    case 7:
                        newPage = new AboutProgram();
                        break;
                }
                moreMenuFrame.NavigationService.Navigate(newPage);
            }
        }

        /// <summary>
        /// Contact mode of the feedback form: the subject field is editable and the cancel button
        /// hidden. While a send is in flight, only the open animation runs, so the pending form is
        /// left as it is.
        /// </summary>
        private void openContact() {
            if (isSending)
            {
                //Just display open animation if is is sending action
                (Resources["feedbackOpen"] as Storyboard).Begin();
            }
            else
            {
                feedbackTitle.Text = "ទំនាក់ទំនងយើងខ្ញុំ";
                wordLable.Text = phdWord.Text = "ប្រធានបទ";
                phdComment.Text = "ពណ៌នានៅទីនេះ";
                btsendContent.Text = "ផ្ញើសារ";
                btCancel.Visibility = Visibility.Collapsed;
                btsend.IsEnabled =
                btCancel.IsEnabled =
                txtEmail.IsEnabled =
                txtUsername.IsEnabled =
                txtComment.IsEnabled = true;
                txtUsername.Focus();
                pgrSend.Visibility = Visibility.Collapsed;
                feedbackBlock.Visibility = Visibility.Visible;
                feedbackMsgBlock.Visibility = Visibility.Collapsed;
                feedbackMsg.Text = "";
                txtComment.Text = txtWord.Text = "";
                txtWord.IsEnabled = true;
                if (txtUsername.Text.Length == 0) {
                    // Name and email are filled from saved settings only when the boxes are empty,
                    // so values the user typed survive reopening the form.
                    txtUsername.Text = Properties.Settings.Default.username;
                }
                if (txtEmail.Text.Length == 0)
                {
                    txtEmail.Text = Properties.Settings.Default.email;
                }
                errorValidateLable.Visibility = Visibility.Collapsed;
                (Resources["feedbackOpen"] as Storyboard).Begin();
            }
        }

        #endregion
        #region Feedback Action
        /// <summary>
        /// Report mode of the same form: the word field holds showingWord and is locked, and the
        /// cancel button is shown. Later code tells the two modes apart by the wordLable or
        /// feedbackTitle text set here.
        /// </summary>
        private void btFeedback_Click(object sender, RoutedEventArgs e)
        {
            // Intial to fix scroll first position of scrollviewer feedback
            scrFeedback.ScrollToHome();

            //prevent from report if sending action is running
            if (isSending)
            {
                //Just display open animation if is is sending action
                (Resources["feedbackOpen"] as Storyboard).Begin();
            }
            else
            {
                feedbackTitle.Text = "របាយការណ៍";
                wordLable.Text = phdWord.Text = "ពាក្យ";
                phdComment.Text = "ពណ៌នាកំហុសនៅទីនេះ";
                btsendContent.Text = "រាយការណ៍";
                //make the cancel button visible for report
                btCancel.Visibility = Visibility.Visible;
                btsend.IsEnabled =
                btCancel.IsEnabled =
                txtEmail.IsEnabled =
                txtUsername.IsEnabled =
                txtComment.IsEnabled = true;
                txtUsername.Focus();
                pgrSend.Visibility = Visibility.Collapsed;
                feedbackBlock.Visibility = Visibility.Visible;
                feedbackMsgBlock.Visibility = Visibility.Collapsed;
                txtComment.Text = feedbackMsg.Text = "";
                txtWord.Text = showingWord;


                // Stays locked in report mode; btsend_Click and btFeedbackBack_Click keep it
                // locked when they re-enable the other inputs.
                txtWord.IsEnabled = false;
                if (txtUsername.Text.Length == 0)
                {
                    txtUsername.Text = Properties.Settings.Default.username;
                }
                if (txtEmail.Text.Length == 0)
                {
                    txtEmail.Text = Properties.Settings.Default.email;
                }
                errorValidateLable.Visibility = Visibility.Collapsed;
                (Resources["feedbackOpen"] as Storyboard).Begin();
            }
        }
        #endregion
        #region Textdefinition events for text selection
        /// <summary>
        /// Recomputes the selection popup on every selection change. A non-empty trimmed selection
        /// opens it once, labelled by whether the text is an exact loaded entry; an empty selection
        /// closes it. btoption_Click branches on that label.
        /// </summary>
        private void txtdefinition_SelectionChanged(object sender, RoutedEventArgs e)
        {
            if (txtdefinition.Selection.Text.Length > 0)
            {
                selectedText = txtdefinition.Selection.Text;
                // Line breaks are removed before trimming, so a selection across a line end is
                // joined: "ab\r\ncd" becomes "abcd".
                selectedWord = txtdefinition.Selection.Text.Replace("\r\n", "")
                    .Replace("\n", "")
                    .Replace("\r", "");

                selectedWord = selectedWord.Trim();
                if (selectedWord.Length > 0)
                {
                    // Exact-match check by a linear scan over every loaded form.
                    if (Lexicalentries
                    .Where(lexical => lexical == selectedWord)
                    .Count() > 0)
                    {
                        txtoption.Text = "និយមន័យ";
                    }
                    else
                    {
                        txtoption.Text = "ស្វែងរក";
                    }
                    // The flag keeps the open storyboard from restarting while the popup is
                    // already showing.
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
        #region list word selection
        /// <summary>
        /// Waits 500 ms unless the list holds mouse capture, so stepping through items with arrow
        /// keys loads only the word where the user stops. A selection that changed during the wait
        /// is abandoned here; its own event handles it.
        /// </summary>
        private async void listWord_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //Delay before showing definition
            string selectedItem = listWord.SelectedItem?.ToString();

            if (!(sender as ListBox).IsMouseCaptureWithin)
            {
                await Task.Run(() =>
                {
                    // The wait runs on a worker thread so the UI stays responsive; the handler
                    // resumes on the UI thread.
                    Task.Delay(500).Wait();
                });
            }

            //Check if selected word is not change
            if ((selectedItem == null) || (selectedItem != listWord.SelectedItem?.ToString()))
                return;

            if (listWord.Items.Count > 0)
            {
                string word = listWord.SelectedItem as string;
                // Opening a word from the list starts a new path, so the back stack is cleared
                // after the word is shown.
                if (listWord.SelectedIndex != -1)
                {
                    //Show definition
                    show_definition(word, true, sizeIndex);
                    //clear set back
                    oldWord.Clear();
                }
            }
        }

        /// <summary>
        /// Selecting by item value fires listWord_SelectionChanged, which shows the definition;
        /// ScrollIntoView then brings the item into view.
        /// </summary>
        private void selectWord(object word)
        {
            listWord.SelectedItem = word;
            listWord.ScrollIntoView(listWord.SelectedItem);
            listWord.UpdateLayout();
        }
        #endregion
        #region Search Box Events handle

        /// <summary>
        /// Acts only while the list has items. Enter selects an exact loaded match that is not
        /// already shown. For unknown non-empty text it clears the selection and writes a centred
        /// message into the definition pane. Down moves focus to the first list item.
        /// </summary>
        private void txtSearch_KeyDown(object sender, KeyEventArgs e)
        {
            // Set animation when typing enter 
            if (!listWord.Items.IsEmpty)
            {
                switch (e.Key)
                {
                    case Key.Return:
                        //check if search result is not empty
                        if (Lexicalentries.Contains(txtSearch.Text))
                        {
                            //check is item is to select
                            if (!txtSearch.Text.Equals(showingWord))
                            {
                                //Select item 
                                selectWord(txtSearch.Text);
                            }
                        }
                        else if (txtSearch.Text.Length > 0)
                        {
                            // An index of -1 makes listWord_SelectionChanged return early for a
                            // null item, so nothing is loaded.
                            listWord.SelectedIndex = -1;
                            listWord.UpdateLayout();
                            txtdefinition.Document.Blocks.Clear();
                            showingWord = "";
                            Paragraph messageParagraph = new Paragraph();
                            messageParagraph.Margin = new Thickness(0, 5, 0, 5);
                            messageParagraph.TextAlignment = TextAlignment.Center;
                            Run messageRun = new Run();
                            messageRun.FontSize = 18;
                            messageRun.Text = "\nកម្មវិធីពុំអាចស្វែងរកឃើញនូវពាក្យនេះទេ";
                            messageRun.Foreground = new SolidColorBrush(Colors.Gray);
                            messageParagraph.Inlines.Add(messageRun);
                            messageParagraph.Inlines.Add(new LineBreak());
                            txtdefinition.Document.Blocks.Add(messageParagraph);
                            // Turning off focus and setting the arrow cursor stops text selection
                            // in the message; show_definition turns both back on.
                            txtdefinition.Focusable = false;
                            txtdefinition.Cursor = Cursors.Arrow;
                            option.Visibility = Visibility.Collapsed;
                        }
                        e.Handled = true;
                        break;
                    case Key.Down:
                        // Down always selects the first item, whatever was selected before.
                        listWord.SelectedIndex = 0;
                        // The layout pass generates the item container so ContainerFromItem can
                        // return it for focusing.
                        listWord.UpdateLayout();
                        ((ListBoxItem)listWord
                        .ItemContainerGenerator
                        .ContainerFromItem(listWord.SelectedItem))
                        .Focus();
                        e.Handled = true;
                        break;
                    default:
                        break;
                }
            }
        }

        #endregion
        #region Pase Loaded
        /// <summary>
        /// A worker thread creates Context and reads every distinct written form into
        /// Lexicalentries, clearing the list first because Loaded can fire again. Menu index 0 is
        /// then selected, which fills the word list through listMenu_SelectionChanged. The first
        /// word is shown without recording, the size buttons follow the saved step, and back
        /// navigation is blocked.
        /// </summary>
        private async void Page_Loaded(object sender, RoutedEventArgs e)
        {
            //Load all lexical form into list
            await Task.Run(async () =>
            {
                Context = new WordContext();
                List<string> resultlexical = await Context.Lexicalentry
                    .FromSqlRaw("SELECT DISTINCT writtenForm FROM lexicalentry")
                    .Select(lex => lex.writtenForm)
                    .ToListAsync();
                // Loaded comes again when the page re-enters the visual tree; the list is refilled.
                Lexicalentries.Clear();
                Lexicalentries.AddRange(resultlexical);
            });

            // Show Definition of first Item
            listMenu.SelectedIndex = 0;
            listMenu.UpdateLayout();

            // The total is appended only once; the check for its prefix in txtTotal keeps a
            // repeated Loaded from adding it again.
            if (listWord.Items.Count > 0)
            {
                //Update total word
                if (!txtTotal.Text.Contains("៖ "))
                {
                    Run totalRun = new Run();
                    // toKhmerNumber writes the count digit by digit.
                    totalRun.Text = "៖ " + toKhmerNumber(Lexicalentries.Count) + " ពាក្យ";
                    txtTotal.Inlines.Add(totalRun);
                }


                //Show reading history
                sizeIndex = DorleVo.Properties.Settings.Default.fontSizeIndex;
                // The first list item is shown with recording off, so startup does not change
                // history.
                string word = listWord.Items[0].ToString();
                show_definition(word, false, sizeIndex);


                //Change opcaty of button size
                //If size is 0 disable the size decreease button
                if (sizeIndex == 0)
                {
                    // Only the button at the end already reached is disabled; 0 and 9 are the
                    // limits the size handlers use.
                    btSizeDecrease.IsEnabled = false;
                    btSizeDecrease.Opacity = 0.5;
                }
                else if (sizeIndex == 9)//disable the size increase button
                {
                    btSizeIncrease.IsEnabled = false;
                    btSizeIncrease.Opacity = 0.5;
                }
            }
            //Set focus for keyboard shortcut
            txtSearch.Focus();
            //Move cursor to end
            txtSearch.SelectionStart = txtSearch.Text.Length;

            //Handle navigating when user click back
            NavigationService.Navigating += NavigationService_Navigating;
        }

        /// <summary>
        /// Cancels every Back navigation raised by this page's NavigationService.
        /// </summary>
        private void NavigationService_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            if (e.NavigationMode == NavigationMode.Back)
            {
                e.Cancel = true;
            }
        }
        #endregion

        #region Bookmark Add or Remove
        /// <summary>
        /// Toggles showingWord in remembers. In the bookmark view the list is edited in place and
        /// the selected index kept when an item remains after it; otherwise the last item is
        /// selected. Example: three items with index 2 selected; removing one leaves two, 2 &gt; 3
        /// is false, so index 1 is selected. The new selection reloads the definition through
        /// listWord_SelectionChanged.
        /// </summary>
        private void btBookmark_Click(object sender, RoutedEventArgs e)
        {
            if (!remembers.Contains(showingWord))
            {
                //add new item on list
                remembers.Add(showingWord);
                if (listMenu.SelectedIndex == 1)
                {
                    messageEmpty.Visibility = Visibility.Collapsed;
                    int originalIndex = listWord.SelectedIndex;
                    wordsItemsSourse.Add(showingWord);
                    //set new seleted index
                    if (listWord.Items.Count > originalIndex + 1)
                    {
                        listWord.SelectedIndex = originalIndex;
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
                //Remove from list
                remembers.Remove(showingWord);
                if (listMenu.SelectedIndex == 1)
                {
                    //remove item in wordsitem list
                    if (remembers.Count == 0)
                    {
                        // Removing the last bookmark shows the empty message and clears the list.
                        messageEmpty.Text = "បញ្ជីទទេ";
                        messageEmpty.Visibility = Visibility.Visible;
                        // Clear old lexical from other menu
                        wordsItemsSourse.Clear();
                    }
                    else
                    {
                        messageEmpty.Visibility = Visibility.Collapsed;
                        int originalIndex = listWord.SelectedIndex;
                        wordsItemsSourse.Remove(showingWord);
                        if (listWord.Items.Count > originalIndex + 1)
                        {
                            listWord.SelectedIndex = originalIndex;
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

        #region Back View
        /// <summary>
        /// Pops the most recent back-stack word and shows it with recording off; the pop updates
        /// the back button through OldWord_CollectionChanged.
        /// </summary>
        private void btBackWord_Click(object sender, RoutedEventArgs e)
        {
            //back view
            if (oldWord.Count > 0)
            {
                // The last element is the most recent, since btoption_Click appends to the end.
                var word = oldWord[oldWord.Count - 1];
                oldWord.RemoveAt(oldWord.Count - 1);
                show_definition(word, false, sizeIndex);
            }
        }
        #endregion
        #region Helper functions
        /// <summary>
        /// Writes Khmer digits by recursion in base 10. 1234 becomes toKhmerNumber(123) plus the
        /// digit for 4, and so on down to single digits, each handled by a branch below; the final
        /// branch covers 9.
        /// </summary>
        private string toKhmerNumber(int number)
        {
            if (number >= 10)
            {
                return toKhmerNumber(number / 10) + toKhmerNumber(number % 10);
            }
            else if (number == 8)
            {
                return "៨";
            }
            else if (number == 7)
            {
                return "៧";
            }
            else if (number == 6)
            {
                return "៦";
            }
            else if (number == 5)
            {
                return "៥";
            }
            else if (number == 4)
            {
                return "៤";
            }
            else if (number == 3)
            {
                return "៣";
            }
            else if (number == 2)
            {
                return "២";
            }
            else if (number == 1)
            {
                return "១";
            }
            else if (number == 0)
            {
                return "០";
            }
            else
            {
                return "៩";
            }
        }

        /// <summary>
        /// Expands an abbreviated part-of-speech code to its full label; unknown codes are returned
        /// unchanged.
        /// </summary>
        private string partOfSpeechConvert(string partOfSpeech)
        {
            string convertPartOfSpeech = partOfSpeech;
            switch (partOfSpeech)
            {
                case "កិ":
                    convertPartOfSpeech = "កិរិយាសព្ទ";
                    break;
                case "កិវិ":
                    convertPartOfSpeech = "កិរិយាវិសេសន៍";
                    break;
                case "កិនុ":
                    convertPartOfSpeech = "កិរិយានុគ្រោះ";
                    break;
                case "គុ":
                    convertPartOfSpeech = "គុណសព្ទ";
                    break;
                case "ន":
                    convertPartOfSpeech = "នាមសព្ទ";
                    break;
                case "សព្វ":
                    convertPartOfSpeech = "សព្វនាម";
                    break;
                case "និ":
                    convertPartOfSpeech = "និបាតសព្ទ";
                    break;
                case "និស":
                    convertPartOfSpeech = "និបាតសព្ទជាសន្ធាន";
                    break;
                case "សន្ធ":
                    convertPartOfSpeech = "សន្ធាន";
                    break;
                case "បុ":
                    convertPartOfSpeech = "បុរិសសព្វនាម";
                    break;
                case "វិស":
                    convertPartOfSpeech = "វិសេសនសព្វនាម";
                    break;
                case "ឧ":
                    convertPartOfSpeech = "ឧទានសព្ទ";
                    break;
                case "អានិ":
                    convertPartOfSpeech = "អាយតនិបាត";
                    break;
                case "ប":
                    convertPartOfSpeech = "បរិវារសព្ទ";
                    break;
                case "សំខ្យា":
                    convertPartOfSpeech = "សំខ្យាសព្វ";
                    break;
                case "សំខ្យានុ":
                    convertPartOfSpeech = "សំខ្យានុគ្រោះ";
                    break;
                case "បូសំ":
                    convertPartOfSpeech = "បុរណសំខ្យា";
                    break;
                case "បសំ":
                    convertPartOfSpeech = "បកតិសំខ្យា";
                    break;
            }
            return convertPartOfSpeech;
        }

        #endregion

        /// <summary>
        /// Collapses the selection first. With the definition label and a word other than the one
        /// shown, showingWord is pushed on the back stack and the word shown with recording.
        /// Otherwise the search view opens with the selection as search text. The popup then closes
        /// and its flags reset.
        /// </summary>
        private void btoption_Click(object sender, RoutedEventArgs e)
        {
            //Clear selected test
            txtdefinition.Selection.Select(txtdefinition.Selection.Start, txtdefinition.Selection.Start);
            if (txtoption.Text == "និយមន័យ")
            {
                //Check if showing word is not select word
                if (showingWord != selectedWord)
                {
                    // Clearing the list selection avoids leaving an unrelated list word selected;
                    // listWord_SelectionChanged ignores the null item.
                    listWord.SelectedIndex = -1;
                    listWord.UpdateLayout();
                    //Save old word for back action
                    oldWord.Add(showingWord);
                    //Show definition
                    show_definition(selectedWord, true, sizeIndex);
                }
            }
            else
            {
                listMenu.SelectedIndex = 0;
                listMenu.UpdateLayout();
                // Setting the text fires txtSearch_TextChanged, which starts the debounced search.
                txtSearch.Text = selectedWord;
                txtSearch.Focus();
                txtSearch.SelectionStart = txtSearch.Text.Length;
            }
            (Resources["close"] as Storyboard).Begin();
            isSelectOptionHover = false;
            isShowingSelectOption = false;

        }

        /// <summary>
        /// Copies the raw selection, not the trimmed word, then closes the popup.
        /// </summary>
        private void btcopy_Click(object sender, RoutedEventArgs e)
        {
            //Clear selected test
            txtdefinition.Selection.Select(txtdefinition.Selection.Start, txtdefinition.Selection.Start);
            if (selectedText.Length > 0)
            {
                Clipboard.SetText(selectedText);
            }
            (Resources["close"] as Storyboard).Begin();
            isSelectOptionHover = false;
            isShowingSelectOption = false;
        }

        /// <summary>
        /// Keeps the selection when focus moves to the popup so its buttons can still read it; any
        /// other focus loss collapses the selection.
        /// </summary>
        private void txtdefinition_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!isSelectOptionHover)
            {
                //Clear selected test
                txtdefinition.Selection.Select(txtdefinition.Selection.Start, txtdefinition.Selection.Start);
            }
        }

        /// <summary>
        /// Inputs are disabled during validation and enabled again when it fails. Only the first
        /// failed rule is shown: name empty, email shorter than 10 characters, subject or word
        /// empty, comment shorter than 10 characters. A box showing its placeholder hint counts
        /// as empty.
        /// </summary>
        private void btsend_Click(object sender, RoutedEventArgs e)
        {

            //set animation before sending

            pgrSend.Visibility = Visibility.Visible;
            errorValidateLable.Visibility = Visibility.Collapsed;
            txtUsername.IsEnabled =
            txtWord.IsEnabled =
            txtComment.IsEnabled =
            txtEmail.IsEnabled =
            btCancel.IsEnabled =
            btsend.IsEnabled = false;
            //Validate form for invalid data
            bool isValidated = true;
            if (txtUsername.Text.Length == 0 || (string)txtUsername.Tag == "Placeholder")
            {
                errorValidateLable.Text = "សូមបំពេញឈ្មោះរបស់លោកអ្នក";
                isValidated = false;
            }
            else if (txtEmail.Text.Length < 10 || (string)txtEmail.Tag == "Placeholder")
            {
                errorValidateLable.Text = "សូមបំពេញសារអេឡិចត្រូនិចរបស់លោកអ្នក ឲ្យបានត្រឹមត្រូវ";
                isValidated = false;
            }
            else if (txtWord.Text.Length == 0)
            {
                errorValidateLable.Text = "សូមបំពេញនូវប្រធានបទរបស់លោកអ្នក";
                isValidated = false;
            }
            else if (txtComment.Text.Length < 10 || (string)txtComment.Tag == "Placeholder")
            {
                isValidated = false;
                errorValidateLable.Text = "សូម​សរសេរ​ពណ៌នា​អោយ​បាន​ក្បោះ​ក្បាយ​ជាង​នេះ";
            }
            // On success the inputs stay disabled; btFeedbackBack_Click re-enables them when the
            // user returns from the result message.
            if (isValidated)
            {
                pgrSend.Visibility = Visibility.Visible;
                send();
            }
            else
            {
                btsend.IsEnabled =
                btCancel.IsEnabled =
                txtEmail.IsEnabled =
                txtUsername.IsEnabled =
                txtComment.IsEnabled = true;
                // Report mode is recognized by the label text set in btFeedback_Click; its word
                // field stays locked.
                if (wordLable.Text == "ពាក្យ")
                {
                    txtWord.IsEnabled = false;
                }
                else
                {
                    txtWord.IsEnabled = true;
                }
                pgrSend.Visibility = Visibility.Collapsed;
                errorValidateLable.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Only runs the close storyboard; the form contents and any pending send are left as they
        /// are.
        /// </summary>
        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            (Resources["feedbackClose"] as Storyboard).Begin();
        }

        /// <summary>
        /// Saves the name and email to settings, then posts a JSON object: DatabaseInfo
        /// credentials, name, email, a fixed phone of "0", word and comment. Writing and reading
        /// run on a worker thread with exceptions swallowed. Only a 200 response with a JSON
        /// content type clears isSending; every other outcome leaves it set and takes the failure
        /// branch.
        /// </summary>
        async void send()
        {
            isSending = true;
            dynamic myjsondata = new ExpandoObject();
            myjsondata.username = DatabaseInfo.USERNAME;
            myjsondata.password = DatabaseInfo.PASSWORD;
            Properties.Settings setting = DorleVo.Properties.Settings.Default;
            setting.username = myjsondata.name = txtUsername.Text;
            setting.email = myjsondata.email = txtEmail.Text;
            myjsondata.phone = "0";
            DorleVo.Properties.Settings.Default.Save();
            myjsondata.word = txtWord.Text;
            myjsondata.comment = txtComment.Text;

            // Newtonsoft serializes each member added to the ExpandoObject as a JSON property.
            String json = Newtonsoft.Json.JsonConvert.SerializeObject(myjsondata);

            // The request is created on the UI thread; its body is written and its response read
            // on the worker below.
            HttpWebRequest webRequest = WebRequest.Create(FeedbackInfo.REQUESTURI) as HttpWebRequest;
            webRequest.ContentType = "application/json";
            webRequest.Method = "POST";

            await Task.Run(() =>
            {
                try
                {
                    using (var streamWriter = new StreamWriter(webRequest.GetRequestStream()))
                    {
                        streamWriter.Write(json);
                        streamWriter.Flush();
                        streamWriter.Close();
                    }
                }
                catch (Exception)
                {
                }

                try
                {
                    using (var httpResponse = (HttpWebResponse)webRequest.GetResponse())
                    {
                        // Success needs both status 200 and a content type containing "json";
                        // anything else, including a thrown exception, leaves isSending true.
                        if (httpResponse.StatusCode == HttpStatusCode.OK && httpResponse.ContentType.Contains("json"))
                        {
                            isSending = false;
                        }
                    }
                }
                catch (Exception)
                {
                }

            });

            // Back on the UI thread, the form is replaced by the result message and the retry
            // spinner is hidden.
            feedbackBlock.Visibility = Visibility.Collapsed;
            feedbackMsgBlock.Visibility = Visibility.Visible;
            pgrRefresh.Visibility = Visibility.Collapsed;
            // On success the comment is cleared. txtWord is cleared only in contact mode, because
            // report mode keeps the reported word locked; btsend_Click disabled it in both, so the
            // mode is read from wordLable.
            if (!isSending)
            {
                feedbackMsg.Text = "សូមអរគុណចំពោះការផ្ដល់មតិ";
                btFeedbackRefresh.Visibility = Visibility.Collapsed;
                txtComment.Text = "";
                if (wordLable.Text != "ពាក្យ")
                {
                    txtWord.Text = "";
                }
            }
            else
            {
                // Failure resets isSending and shows the retry button, whose handler calls send
                // again with the current field contents.
                isSending = false;
                btFeedbackRefresh.Visibility = Visibility.Visible;
                feedbackMsg.Text = "ការរាយការណ៍បរាជ័យ\nសូមពិនិត្យការតភ្ជាប់ប្រព័ន្ធអ៊ីនធឺណិតរបស់លោកអ្នក";
            }
        }

        /// <summary>
        /// Returns from the result message to the form and re-enables its inputs. Here report mode,
        /// with its locked word field, is recognized by the title.
        /// </summary>
        private void btFeedbackBack_Click(object sender, RoutedEventArgs e)
        {

            pgrSend.Visibility = Visibility.Collapsed;
            feedbackMsgBlock.Visibility = Visibility.Collapsed;
            feedbackBlock.Visibility = Visibility.Visible;
            btsend.IsEnabled =
            btCancel.IsEnabled =
            txtEmail.IsEnabled =
            txtUsername.IsEnabled =
            txtComment.IsEnabled = true;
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
            pgrRefresh.Visibility = Visibility.Visible;
            send();
        }

        /// <summary>
        /// Focus on the main menu closes the feedback overlay.
        /// </summary>
        private void listMenu_GotFocus(object sender, RoutedEventArgs e)
        {
            //Close report view if user focus on any control
            btCancel_Click(new object(), new RoutedEventArgs());
        }

        //Handlers for placeholder text
        public void RemoveText(object sender)
        {
            // A box tagged Placeholder holds hint text; focus clears it and marks the box as
            // holding real text in black.
            TextBox box = ((TextBox)sender);
            if (((string)box.Tag) == "Placeholder")
            {
                box.Text = "";
                box.Tag = "Text";
                box.Foreground = new SolidColorBrush(Colors.Black);
            }
        }

        public void AddText(object sender, string text)
        {
            // A box that loses focus empty or whitespace-only gets its hint back in gray and is
            // tagged Placeholder, which btsend_Click treats as empty.
            TextBox box = ((TextBox)sender);
            if (string.IsNullOrWhiteSpace(box.Text))
            {
                box.Text = text;
                box.Foreground = new SolidColorBrush(Colors.Gray);
                box.Tag = "Placeholder";
            }
        }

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

        /// <summary>
        /// Asks Windows for the character the key produces under the current keyboard state and
        /// layout. It returns a space when there is none or for a result of -1, otherwise the first
        /// UTF-16 unit written into the two-unit buffer.
        /// </summary>
        public static char GetCharFromKey(Key key)
        {
            char ch = ' ';

            int virtualKey = KeyInterop.VirtualKeyFromKey(key);
            byte[] keyboardState = new byte[256];
            GetKeyboardState(keyboardState);

            // ToUnicode needs the scan code as well as the virtual key, so it is derived here from
            // the virtual key.
            uint scanCode = MapVirtualKey((uint)virtualKey, MapType.MAPVK_VK_TO_VSC);
            StringBuilder stringBuilder = new StringBuilder(2);

            int result = ToUnicode((uint)virtualKey, scanCode, keyboardState, stringBuilder, stringBuilder.Capacity, 0);
            switch (result)
            {
                case 0:
                    // No character.
                    break;
                case 1:
                    // Single character.
                    ch = stringBuilder[0];
                    break;

                case -1:
                    // Dedicated key (such as an accent character).
                    break;

                // Results of two or more units also return only the first.
                default:
                    ch = stringBuilder[0];
                    break;
            }
            return ch;
        }

        private void txtSearch_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // A key producing character 6098 is appended at the end of the text and marked
            // handled, so the box does not process the key itself, and the caret moves to the end.
            // The username, word and comment boxes repeat this handling.
            char ch = GetCharFromKey(e.Key);
            if (ch == 6098)
            {
                txtSearch.Text = txtSearch.Text + ch.ToString();
                txtSearch.SelectionStart = txtSearch.Text.Length;
                e.Handled = true;
            }
            // Down is forwarded from the preview stage to txtSearch_KeyDown, which moves focus
            // into the list.
            if (e.IsDown && e.Key == Key.Down)
            {
                txtSearch_KeyDown(sender, e);
            }
        }

        private void listWord_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Up on the first list item moves focus back to the search box, the reverse of Down in
            // txtSearch_KeyDown.
            if (e.IsDown && e.Key == Key.Up && listWord.SelectedIndex == 0)
            {
                txtSearch.Focus();
                e.Handled = true;
            }


        }

        /// <summary>
        /// Opens the popup when the double-click left a selection; unlike the mouse-up handler it
        /// does not check whether the popup is already showing.
        /// </summary>
        private void txtdefinition_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (txtdefinition.Selection.Text.Length > 0)
            {
                (Resources["open"] as Storyboard).Begin();
                isShowingSelectOption = true;
            }
        }

        /// <summary>
        /// Opens the share address through the shell, then copies the plain text of the whole
        /// definition document to the clipboard.
        /// </summary>
        private void btShare_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo("https://www.facebook.com/sharer.php?u=https://facebook.com"));
            e.Handled = true;
            TextRange text = new TextRange(txtdefinition.Document.ContentStart, txtdefinition.Document.ContentEnd);
            Clipboard.SetText(text.Text);
        }

        private void selectOption_MouseEnter(object sender, MouseEventArgs e)
        {
            // Set on entry and cleared on leave; txtdefinition_LostFocus reads it.
            isSelectOptionHover = true;
        }

        private void selectOption_MouseLeave(object sender, MouseEventArgs e)
        {
            isSelectOptionHover = false;
        }

        private void txtdefinition_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Mouse-up opens the popup only if it is not already showing.
            if (txtdefinition.Selection.Text.Length > 0 && !isShowingSelectOption)
            {
                (Resources["open"] as Storyboard).Begin();
                isShowingSelectOption = true;
            }
        }
        private void txtUsername_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            char ch = GetCharFromKey(e.Key);
            if (ch == 6098)
            {
                txtUsername.Text += ch;
                txtUsername.SelectionStart = txtUsername.Text.Length;
                e.Handled = true;
            }
        }

        private void txtWord_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            char ch = GetCharFromKey(e.Key);
            if (ch == 6098)
            {
                txtWord.Text = txtWord.Text + ch.ToString();
                txtWord.SelectionStart = txtWord.Text.Length;
                e.Handled = true;
            }
        }

        private void txtComment_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            char ch = GetCharFromKey(e.Key);
            if (ch == 6098)
            {
                txtComment.Text = txtComment.Text + ch.ToString();
                txtComment.SelectionStart = txtComment.Text.Length;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Applies when the contact entry is selected in the more menu and the frame gains focus.
        /// The selection moves back to the entry matching the type of the frame's current page, and
        /// the feedback overlay closes.
        /// </summary>
        private void moreMenuFrame_GotFocus(object sender, RoutedEventArgs e)
        {
            //Try to change Menu item when user click on back button
            if (listMoreMenu.SelectedIndex == 6 && listMenu.SelectedIndex == 3) {
                //Change visibility
                imgContact.Visibility = Visibility.Visible;
                imgContactSelected.Visibility = Visibility.Collapsed;
                //Close report  view
                btCancel_Click(new object(), new RoutedEventArgs());
                //disable event for a while
                Type type = (moreMenuFrame.Content).GetType();
                // The selection handler is detached so that restoring the index does not navigate
                // again; it is reattached after the switch.
                listMoreMenu.SelectionChanged -= listMoreMenu_SelectionChanged;
                switch (type.Name)
                {
                    case "Introduction":
                        listMoreMenu.SelectedIndex = 0;
                        imgIntroSelected.Visibility = Visibility.Visible;
                        imgIntro.Visibility = Visibility.Collapsed;
                        break;
                    case "About":
                        listMoreMenu.SelectedIndex = 1;
                        imgAboutSelected.Visibility = Visibility.Visible;
                        imgAbout.Visibility = Visibility.Collapsed;
                        break;
                    case "Keyword":
                        listMoreMenu.SelectedIndex = 2;
                        imgKeywordSelected.Visibility = Visibility.Visible;
                        imgKeyword.Visibility = Visibility.Collapsed;
                        break;
                    case "Letter":
                        listMoreMenu.SelectedIndex = 3;
                        imgSrakSelected.Visibility = Visibility.Visible;
                        imgSrak.Visibility = Visibility.Collapsed;
                        break;
                    case "Help":
                        listMoreMenu.SelectedIndex = 4;
                        imgHelpSelected.Visibility = Visibility.Visible;
                        imgHelp.Visibility = Visibility.Collapsed;
                        break;
                    case "Team":
                        listMoreMenu.SelectedIndex = 5;
                        imgTeamSelected.Visibility = Visibility.Visible;
                        imgTeam.Visibility = Visibility.Collapsed;
                        break;
                    default:
                        break;
                }
                listMoreMenu.SelectionChanged += listMoreMenu_SelectionChanged;
            }

        }

        /// <summary>
        /// Steps the size up to at most 9, re-renders showingWord without recording, and saves the
        /// step. Example: going from 8 to 9 disables the increase button and makes the title 48
        /// points.
        /// </summary>
        private void btSizeIncrease_Click(object sender, RoutedEventArgs e)
        {
            if (sizeIndex < 9)
            {
                sizeIndex++;
                show_definition(showingWord, false, sizeIndex);
                if (sizeIndex == 9)
                {
                    btSizeIncrease.IsEnabled = false;
                    btSizeIncrease.Opacity = 0.5;
                }
                //Save font size perferrence
                DorleVo.Properties.Settings.Default.fontSizeIndex = sizeIndex;
                DorleVo.Properties.Settings.Default.Save();
            }

            //Active decrease button
            if (!btSizeDecrease.IsEnabled)
            {
                // After an increase there is room to decrease, so the decrease button is turned
                // back on if it was off.
                btSizeDecrease.IsEnabled = true;
                btSizeDecrease.Opacity = 1;
            }
        }

        /// <summary>
        /// Mirror of btSizeIncrease_Click: steps down to at least 0, re-renders without recording,
        /// saves the step, and re-enables the increase button.
        /// </summary>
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
                //Save font size perferrence
                DorleVo.Properties.Settings.Default.fontSizeIndex = sizeIndex;
                DorleVo.Properties.Settings.Default.Save();
            }
            //Active increase buttion
            if (!btSizeIncrease.IsEnabled)
            {
                btSizeIncrease.IsEnabled = true;
                btSizeIncrease.Opacity = 1;
            }
        }
    }
}
