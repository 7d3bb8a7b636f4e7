/*
 * A page that collects feedback on one word, along with a username, an email address and a
 * comment, and posts it as JSON to FeedbackInfo.REQUESTURI. Clicking send checks that the fields
 * are filled in and then calls send. send saves the name and email to settings, posts the request,
 * and swaps the form panel for a message panel whose text depends on the response status. The
 * refresh button retries send, and the back button brings the form back with its fields unchanged.
 */
using DorleVo.Helper;
using DorleVo.Properties;
using System;
using System.Dynamic;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;

namespace DorleVo
{
    /// <summary>
    /// Interaction logic for Feedback.xaml
    /// </summary>
    public partial class Feedback : Page
    {
        /// <summary>
        /// Starts with the form panel visible and the result panel hidden. The word is filled in
        /// from the caller, and the name and email come from the settings that send last saved.
        /// </summary>
        public Feedback(string word)
        {
            InitializeComponent();
            pgrSend.Visibility = Visibility.Hidden;
            feedbackBlock.Visibility = Visibility.Visible;
            feedbackMsgBlock.Visibility = Visibility.Hidden;
            txtComment.Text = "";
            feedbackMsg.Text = "";
            txtWord.Text = word;
            txtUsername.Text = Settings.Default.username;
            txtEmail.Text = Settings.Default.email;
        }

        private void btsend_Click(object sender, RoutedEventArgs e)
        {
            bool isValid = true;

            // All four text boxes must be non-empty; if any is empty, only the error label is
            // shown and nothing is sent.
            if (txtComment.Text.Length == 0 || txtEmail.Text.Length == 0 || txtPhone.Text.Length == 0 || txtUsername.Text.Length == 0)
            {
                isValid = false;
            }

            if (isValid)
            {
                pgrSend.Visibility = Visibility.Visible;
                send();
            }
            else
            {
                errorValidateLable.Visibility = Visibility.Visible;
            }
        }

        private void btCancel_Click(object sender, RoutedEventArgs e)
        {

        }

        private void send()
        {
             dynamic data = new ExpandoObject();
            data.username = DatabaseInfo.USERNAME;
            data.password = DatabaseInfo.PASSWORD;
            // Each chained assignment writes the text into both the payload and the setting, and
            // settings are saved before the request is made, so the values persist even when
            // sending fails.
            Settings.Default.username = data.name = txtUsername.Text;
            Settings.Default.email = data.email = txtEmail.Text;
            Settings.Default.Save();
            data.word = txtWord.Text;
            data.comment = txtComment.Text;
            // The JSON keys are the members added above: username, password, name, email, word and
            // comment.
            string json = JsonConvert.SerializeObject(data);

            HttpWebRequest http = (HttpWebRequest)WebRequest.Create(FeedbackInfo.REQUESTURI);
            http.ContentType = "application/json";
            http.Method = "POST";

            // Any exception while writing the body is caught and ignored, so the outcome is
            // decided only by the GetResponse call below.
            try
            {
                using (StreamWriter streamWriter = new StreamWriter(http.GetRequestStream()))
                {
                    streamWriter.Write(json);
                    streamWriter.Flush();
                    streamWriter.Close();
                }
            }
            catch (Exception)
            {

            }

            // The panel switch happens before the response is read, and the retry progress
            // indicator is hidden.
            feedbackBlock.Visibility = Visibility.Hidden;
            feedbackMsgBlock.Visibility = Visibility.Visible;
            pgrRefresh.Visibility = Visibility.Hidden;
            HttpStatusCode status;
            try
            {
                // HttpWebRequest.GetResponse throws WebException for error statuses, so those
                // responses, like network failures, end up as ServiceUnavailable.
                using (HttpWebResponse httpResponse = (HttpWebResponse)http.GetResponse())
                {
                    status = httpResponse.StatusCode;
                }
            }
            catch (WebException)
            {
                status = HttpStatusCode.ServiceUnavailable;
            }
            // Only OK counts as success; any other status shows the failure message and the retry
            // button.
            if (status == HttpStatusCode.OK)
            {
                feedbackMsg.Text = "ការរាយការណ៍បានដំណើរការដោយជោគជ័យ\nសូមអរគុណ";
                btFeedbackRefresh.Visibility = Visibility.Hidden;
            }
            else
            {
                btFeedbackRefresh.Visibility = Visibility.Visible;
                feedbackMsg.Text = "ការរាយការណ៍បរាជ័យ\nសូមពិនិត្យការតភ្ជាប់ប្រព័ន្ធអ៊ីនធឺណិតរបស់លោកអ្នក";
            }
        }

        private void btFeedbackBack_Click(object sender, RoutedEventArgs e)
        {
            // Only the visibility of the panels changes, so the text boxes keep what the user
            // typed.
            pgrSend.Visibility = Visibility.Hidden;
            feedbackMsgBlock.Visibility = Visibility.Hidden;
            feedbackBlock.Visibility = Visibility.Visible;
        }

        private void btFeedbackRefresh_Click(object sender, RoutedEventArgs e)
        {
            pgrRefresh.Visibility = Visibility.Visible;
            // send builds a new request from the current text box values each time.
            send();
        }
    }
}
