namespace GsmReader
{
    // Информация о GSM-модуле
    public class ModemInfo
    {
        // Производитель
        public string Vendor { get; set; }

        // Модель
        public string Model { get; set; }

        // Версия программного обеспечения
        public string Software { get; set; }

        // Серийный номер модуля
        public string IMEI { get; set; }

        // Номер абонента SIM
        public string IMSI { get; set; }

        // Оператор
        public string Operator { get; set; }

        // Управление двумя SIM доступно
        public bool isTwoSIMcontrol { get; set; }

        // Вставлены две SIM
        public bool isTwoSIM { get; set; }

        // Включена первая SIM
        public bool isSIM1on { get; set; }

        // Конструктор
        public ModemInfo()
        {
            Vendor = "н/д";
            Model = "н/д";
            Software = "н/д";
            IMEI = "н/д";
            IMSI = "н/д";
            Operator = "н/д";
        }
    }
}
