/*
 * Holds one cell's readings as text fields plus an integer RSSI, all preset to the placeholder
 * "н/д" or -113 so that unread fields still display something. Normalize turns zero and dash codes
 * into empty strings and resets an all-empty channel-0 entry. Band derives a band name from the
 * numeric channel each time it is read. CellPanel shows these values and maps RSSI onto its bar.
 */
namespace GsmReader
{
    // Информация соты
    public class CellInfo
    {
        // Код зоны местоположения
        public string LAC { get; set; }

        // Код соты
        public string Cell { get; set; }

        // Коды проверки цвета
        public string BSIC { get; set; }

        // Канал
        public string Channel { get; set; }

        // Уровень сигнала в дБ
        public int RSSI { get; set; }

        // Параметры выбора соты
        public string C1 { get; set; }
        public string C2 { get; set; }

        // Уровень мощности
        public string PWR { get; set; }

        // Уровень сигнала
        public string RxLev { get; set; }

        // GSM-диапазон
        public string Band
        {
            // Parses Channel and checks the ranges in order, and the first match wins. A
            // non-numeric Channel, or a number in a gap such as 125 or 900, keeps "н/д". For
            // example, "62" gives GSM-900, "1000" gives EGSM-900 and "3000" gives UMTS900.
            // Channels 0 and 975–1023 both give EGSM-900, and 512–885 all give GSM-1800.
            get
            {
                int intChannel;
                string band = "н/д";
                if (int.TryParse(Channel, out intChannel))
                    if (intChannel == 0)
                        band = "EGSM-900";
                    else
                        if (intChannel >= 1 && intChannel <= 124)
                            band = "GSM-900";
                        else
                            if (intChannel >= 128 && intChannel <= 251)
                                band = "GSM-850";
                            else
                                if (intChannel >= 259 && intChannel <= 293)
                                    band = "GSM-450";
                                else
                                    if (intChannel >= 306 && intChannel <= 340)
                                        band = "GSM-480";
                                    else
                                        if (intChannel >= 350 && intChannel <= 425)
                                            band = "TGSM-810";
                                        else
                                            if (intChannel >= 438 && intChannel <= 511)
                                                band = "GSM-750";
                                            else
                                                if (intChannel >= 512 && intChannel <= 810)
                                                    band = "GSM-1800";
                                                else
                                                    if (intChannel >= 811 && intChannel <= 885)
                                                        band = "GSM-1800";
                                                    else
                                                        if (intChannel >= 955 && intChannel <= 974)
                                                            band = "RGSM-900";
                                                        else
                                                            if (intChannel >= 975 && intChannel <= 1023)
                                                                band = "EGSM-900";
                                                            else
                                                                if (intChannel >= 2937 && intChannel <= 3088)
                                                                    band = "UMTS900";
                                                                else
                                                                    if (intChannel >= 10562 && intChannel <= 10838)
                                                                        band = "UMTS2100";
                return band;
            }
        }

        public CellInfo()
        {
            LAC = "н/д";
            Cell = "н/д";
            BSIC = "н/д";
            Channel = "н/д";
            // -113 is the floor that CellPanel draws as an empty bar (-113 + 113 = 0), and
            // Normalize resets blank entries to the same value.
            RSSI = -113;
            C1 = "н/д";
            C2 = "н/д";
            PWR = "н/д";
            RxLev = "н/д";
        }


        // Функция нормализации данных после декодирования модулем
        public void Normalize()
        {
            // Zero codes "0000" and "00" and the dash "-" become empty strings, so the panels show
            // blanks instead of filler digits.
            if (LAC == "0000") LAC = string.Empty;
            if (Cell == "0000") Cell = string.Empty;
            if (BSIC == "00") BSIC = string.Empty;
            if (C1 == "-") C1 = string.Empty;
            if (C2 == "-") C2 = string.Empty;
            // An entry counts as empty only when Channel is "0", all five text codes were blanked
            // above, and RSSI is 0 or -1. It then gets an empty Channel, so Band yields "н/д"
            // instead of EGSM-900, and RSSI returns to the -113 floor. Every field must be
            // non-null here, or the Length sum throws NullReferenceException.
            if (Channel == "0" && LAC.Length + Cell.Length + BSIC.Length + C1.Length + C2.Length == 0)
                if (RSSI == 0 || RSSI == -1)
                {
                    Channel = string.Empty;
                    RSSI = -113;
                }
        }
    }
}
