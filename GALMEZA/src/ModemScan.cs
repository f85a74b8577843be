#region using...
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
#endregion
namespace GALMEZA
{
  /// <summary>
  /// Сканриолвание и обработка кодов ошибки модема
  /// </summary>
  public class ModemScan
  {
    /// <summary>
    ///  Большой буфер для поиска в нем кода ошибки модема
    /// </summary>
    List<Byte> modembuf = new List<Byte>();
    /// <summary>
    /// Команды состояния модема
    /// </summary>
    public static String[] modemComAnswer =
    {
      "OK", "CONNECT", "CONNECT 9600", "RING",
      "NO CARRIER", "ERROR", "NO DIALTONE", "BUSY",
      "NO ANSWER", "READY>", "RLP" };

    /// <summary>
    /// Сканирует входной буфер на наличие подстроки из списка modemComAnswer
    /// </summary>
    /// <param name="buf">Входной буфер с данными порта</param>
    /// <param name="onModemMessage">Обратный вызов для обработки комманд модема</param>
    public void Scan(
      Byte[] buf, 
      NetKernel.DelegateMessageStringInt onModemMessage)
    {
      try {
        // Incoming bytes are added to earlier leftovers, so a reply split across two reads can
        // still be matched.
        modembuf.AddRange(buf);
        Int32 modemComAnswerCount = modemComAnswer.Length;
        Boolean found = false;
        Int32 start = 0;
        for (Int32 i = modembuf.Count, j = start; j < i; j++) {
          // The list is tried from its end, so "CONNECT 9600" comes before "CONNECT".
          for (Int32 l = modemComAnswerCount - 1; l >= 0; l--) {
            Byte[] str = ASCIIEncoding.ASCII.GetBytes(modemComAnswer[l]);
            Int32 k = j + str.Length;
            Int32 end = str.Length - 1;
            // Both the first and last byte are checked before the full compare. Because k < i is
            // required, a reply must have at least one byte after it, so a reply that ends the
            // buffer waits for more data.
            if ((modembuf[j] == str[0]) && (k < i) && (modembuf[k - 1] == str[end])) {
              Int32 n = j;
              Int32 m = 0;
              Boolean res = true;
              for (; (n < j + end + 1) && (res != false); n++) {
                if (modembuf[n] != str[m]) {
                  res = false;
                }
                m++;
              }
              if (res) {
                if (onModemMessage != null)
                  onModemMessage(modemComAnswer[l], l);
                start = k;
                // Scanning goes on after the matched reply. The outer j++ then also skips the byte
                // at k.
                j = start;
                found = true;
              }
            }
          }
        }

        // Consumed bytes up to the end of the last match are dropped, and what follows stays for
        // the next call.
        if ((start > 0) && (start <= modembuf.Count)) {
          modembuf.RemoveRange(0, start);
        }
        // If nothing matched and more than 100 bytes have built up, the buffer is emptied so it
        // cannot keep growing.
        if (!found && (modembuf.Count > 100))
          modembuf.Clear();

      }
      catch (Exception ex) {
        MessageBox.Show(this + ". Ошибка в сканере команд модема: " + ex.ToString());
      }
    }
  }//class
}//namespce
