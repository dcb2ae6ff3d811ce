using System;
using System.Collections.Generic;

namespace DefinitionLibrary
{
    public class createCommnadHDLC
    {
        /// <summary>
        /// Builds the complete, flag-delimited SNRM frame as space-separated hex.
        /// </summary>
        public static string commandSNRM(int adrClient, int adrServer)
        {
            string cmd = string.Empty;
            cmd += "A0";
            string sAdr = convertAdrServer(adrServer);
            sAdr = sAdr.Replace(" ", "");
            int size = sAdr.Length / 2;
            // LF is the frame length without the two 7E flags: format (2) + server address +
            // client (1) + control (1) + checksum (2). With a one-byte server address, LF = 7.
            byte LF = (byte)(6 + size);
            cmd += " " + BasicClass.uanByteToString(LF);
            // 0x93 is the HDLC SNRM control byte, sent to open the link.
            cmd += " " + sAdr + " " + BasicClass.uanByteToString((byte)adrClient) + " " + "93";
            // The checksum covers LF - 2 bytes, which is every byte between the flags except the
            // checksum itself. With a one-byte address that is 5 bytes.
            var l = BasicClass.pppfcs16(BasicClass.convertListbyteToMassiv(BasicClass.str_To_Byte(cmd)), 0, LF - 2);
            byte[] mas = BasicClass.calulateCrc(l);
            cmd = "7E " + cmd + " " + BasicClass.uanByteToString(mas[0]) + " " + BasicClass.uanByteToString(mas[1]) + " 7E";
            return cmd;
        }

        /// <summary>
        /// Builds one HDLC command per entry. sCommand must be "index,OBIS,attribute"; fewer than
        /// three parts, or a non-numeric index or attribute, throws.
        /// </summary>
        public static List<Command> createCommandForConnection(List<stCommand> fCommand, byte lastInfPacket, int clientAdress, int serverAdress)
        {
            List<Command> listKom = new List<Command>();
            int countPack = 1;
            byte typeFrame = 0;
            foreach (stCommand ds in fCommand)
            {
                // The control byte is re-read on every pass, because nextInformByte below advances
                // it after each entry.
                typeFrame = BasicClass.lastByteTypeFrame;
                var masSCommand = ds.sCommand.Split(',');
                int identIIK = Convert.ToInt32(masSCommand[0]);
                string OBIS = masSCommand[1];
                int AttributAdrre = Convert.ToInt32(masSCommand[2]);
                string cmd = string.Empty;
                Command tempCommand = null;
                //  Класс операции над объектом. Запрос
                if (ds.typeCommand == 1 && ds.signSetParameters == 0)
                {
                    // countPack is always 1 here and is passed through as the OBIS coding type
                    // (typeCod).
                    tempCommand = Command.createCommand(getNormalRequest(clientAdress, serverAdress, typeFrame, identIIK, OBIS, AttributAdrre, countPack), ds.sCommand, 1);
                }
                // typeCommand 0 with signSetParameters 0 builds a method request that carries
                // matodParameters.
                if (ds.typeCommand == 0 && ds.signSetParameters == 0)
                {
                    tempCommand = Command.createCommand(getNormalActionRequest(clientAdress, serverAdress, typeFrame, identIIK, OBIS, AttributAdrre, ds.matodParameters, countPack),
                        ds.sCommand, 0);
                }
                //  Класс операции над объектом. Действие
                if (ds.typeCommand == 0 && ds.signSetParameters == 3)
                {
                    tempCommand = Command.createCommand(setlActionNormalRequest(clientAdress, serverAdress, typeFrame, identIIK, OBIS, AttributAdrre, ds.matodParameters, countPack),
                        ds.sCommand, 0);
                }
                //  Класс операции над объектом. Запись значения атрибута объекта
                if ((ds.signSetParameters == 1) && (!string.IsNullOrEmpty(ds.valueUanParameters)))
                {
                    tempCommand = Command.createCommand(setNormalParameters(clientAdress, serverAdress, typeFrame, identIIK, OBIS, AttributAdrre, ds.valueUanParameters, countPack),
                        ds.sCommand, 0);
                }
                // Класс операции над объектом. Вызов метода объекта
                if ((ds.signSetParameters == 2) && (!string.IsNullOrEmpty(ds.valueUanParameters)))
                {
                    tempCommand = Command.createCommand(setNormalMetodParameters(clientAdress, serverAdress, typeFrame, identIIK, OBIS, AttributAdrre, ds.valueUanParameters, countPack),
                        ds.sCommand, 0);
                }
                // Only a built command uses up a sequence step; an entry without one leaves the
                // frame counter where it is.
                if (tempCommand != null)
                { listKom.Add(tempCommand); BasicClass.nextInformByte(); }
            }
            return listKom;
        }

        /// <summary>
        /// Same layout as commandSNRM, except the control byte is 0x53 (DISC) to close the link.
        /// </summary>
        public static string commandDISCONECT(int adrClient, int adrServer)
        {
            string cmd = string.Empty;
            cmd += "A0";
            string sAdr = convertAdrServer(adrServer);
            sAdr = sAdr.Replace(" ", "");
            int size = sAdr.Length / 2;
            byte LF = (byte)(6 + size);
            cmd += " " + BasicClass.uanByteToString(LF);
            // DISC control byte.
            cmd += " " + sAdr + " " + BasicClass.uanByteToString((byte)adrClient) + " " + "53";
            var l = BasicClass.pppfcs16(BasicClass.convertListbyteToMassiv(BasicClass.str_To_Byte(cmd)), 0, LF - 2);
            byte[] mas = BasicClass.calulateCrc(l);
            cmd = "7E " + cmd + " " + BasicClass.uanByteToString(mas[0]) + " " + BasicClass.uanByteToString(mas[1]) + " 7E";
            return cmd;
        }

        /// <summary>
        /// Builds a short supervisory frame with the same layout as SNRM, whose control byte is
        /// derived from byteTypeFrame.
        /// </summary>
        public static string commandSupportConnection(int adrClient, int adrServer, byte byteTypeFrame)
        {
            string cmd = string.Empty;
            byte typeFrame = BasicClass.lastByteTypeFrame;
            cmd += "A0";
            string sAdr = convertAdrServer(adrServer);
            sAdr = sAdr.Replace(" ", "");
            int size = sAdr.Length / 2;
            byte LF = (byte)(6 + size);
            cmd += " " + BasicClass.uanByteToString(LF);
            // Keeps the high nibble of byteTypeFrame, adds 0x20 with wrap-around, and forces the
            // low nibble to 1. Example: 0x30 gives 0x51, and 0xF0 gives 0x11.
            byte typeSNRM = (byte)((((byteTypeFrame & 0xF0) + 0x20) % 256) + 1);
            cmd += " " + sAdr + " " + BasicClass.uanByteToString((byte)adrClient) + " " + BasicClass.uanByteToString(typeSNRM);
            var l = BasicClass.pppfcs16(BasicClass.convertListbyteToMassiv(BasicClass.str_To_Byte(cmd)), 0, LF - 2);
            byte[] mas = BasicClass.calulateCrc(l);
            cmd = "7E " + cmd + " " + BasicClass.uanByteToString(mas[0]) + " " + BasicClass.uanByteToString(mas[1]) + " 7E";
            return cmd;
        }

        /// <summary>
        /// Turns the server address into 1, 2 or 4 space-separated hex bytes for the HDLC address
        /// field. An empty result means the address was rejected. Callers do not check for it, so
        /// the frame is then built with no server address bytes at all.
        /// </summary>
        public static string convertAdrServer(int adrServer)
        {
            string res = string.Empty;
            if (adrServer < 256)
            {
                res = BasicClass.uanByteToString((byte)adrServer);
                return res;
            }
            if ((adrServer > (256)) && (adrServer < (65536)))
            {
                byte one = (byte)(adrServer & 0xFF);
                // Values from 256 to 65535 are sent as two bytes, high byte first, and a high byte
                // with its low bit set yields an empty string instead. Example: 0x0410 gives "04
                // 10", while 0x0510 gives "". Exactly 256 and exactly 65536 match no branch and
                // also return the empty string.
                byte two = (byte)((adrServer >> 8) & 0xFF);
                //  Есди второй байт нечетный то возвращаем пустую строку
                if (two % 2 != 0)
                {
                    return res;
                }
                string res2 = BasicClass.uanByteToString(two);
                string res1 = BasicClass.uanByteToString(one);
                res = res2 + " " + res1;
                return res;
            }
            // Addresses from 65537 to 16777215 go here. Either of the two upper bytes having its
            // low bit set rejects the address with an empty string.
            if ((adrServer > 65536) && (adrServer < 16777216))
            {
                byte one = (byte)(adrServer & 0xFF);
                byte two = (byte)((adrServer >> 8) & 0xFF);
                byte three = (byte)((adrServer >> 16) & 0xFF);
                //  Есди три или два последних первых байта нечетные то возвращаем пустую строку
                if (two % 2 != 0 || three % 2 != 0)
                {
                    return res;
                }
                string res2 = BasicClass.uanByteToString(three);
                string res1 = BasicClass.uanByteToString(two);
                string res0 = BasicClass.uanByteToString(one);
                // A three-byte address is padded with a leading "00", so the address field is
                // always four bytes here.
                res = "00" + " " + res2 + " " + res1 + " " + res0;
                return res;
            }
            // Only values above 16777216 reach here. The low bit of the top byte is not checked,
            // only the two middle bytes.
            if (adrServer > 16777216)
            {
                byte one = (byte)(adrServer & 0xFF);
                byte two = (byte)((adrServer >> 8) & 0xFF);
                byte three = (byte)((adrServer >> 16) & 0xFF);
                byte four = (byte)((adrServer >> 24) & 0xFF);
                //  Есди три или два последних первых байта нечетные то возвращаем пустую строку
                if (two % 2 != 0 || three % 2 != 0)
                {
                    return res;
                }
                string res0 = BasicClass.uanByteToString(four);
                string res3 = BasicClass.uanByteToString(three);
                string res2 = BasicClass.uanByteToString(two);
                string res1 = BasicClass.uanByteToString(one);
                res = res0 + " " + res3 + " " + res2 + " " + res1;
                return res;
            }
            return res;
        }

        /// <summary>
        /// Encodes the index as one or two hex bytes. Zero gives an empty string, so no byte is
        /// sent for it.
        /// </summary>
        public static string convertIndexIIK(int indexIIK)
        {
            string res = string.Empty;
            if (indexIIK == 0)
            {
                return res;
            }
            // The byte cast keeps only the low eight bits, so 256 comes out as "00".
            if (indexIIK <= 256)
            {
                res = BasicClass.uanByteToString((byte)indexIIK);
                return res;
            }
            // Values from 257 to 65536 become two bytes, high byte first. Values above 65536
            // return an empty string.
            if (indexIIK > 256 && indexIIK <= 65536)
            {
                byte one = (byte)(indexIIK & 0xFF);
                byte two = (byte)((indexIIK >> 8) & 0xFF);
                string res1 = BasicClass.uanByteToString(two);
                string res2 = BasicClass.uanByteToString(one);
                res = res1 + " " + res2;
                return res;
            }
            return res;
        }

        public static string convertOBIStoSting(string OBIS)
        {
            string res = string.Empty;
            return res;
        }

        #region definitionRequest
        public static string requestAARQpublicClient_old(int adrClient, int adrServer, byte typeFrame)
        {
            string res = string.Empty;string hexString = string.Empty;
            res += "A0";
            string sAdr = convertAdrServer(adrServer);
            // "LF", "H1H2" and "L6" are placeholders. 'L' and 'H' are not hex digits, so they
            // cannot clash with real bytes, and each pair of characters counts as one byte when
            // lengths are measured. Every string inserted into the frame must be plain hex for
            // this to hold.
            res += " " + "LF";//  Длина кадра
            res += " " + sAdr + " " + BasicClass.uanByteToString((byte)adrClient) + " " + BasicClass.uanByteToString(typeFrame);//  Адреса
            res += " " + "H1H2";//  Контрольная сумма полездных данных кадра
            res += " " + "E6E600";//  Содержимое A-XDR-описания APDU
            res += " " + "60L6";//  Тэг AARQ и длина последующих полей для ReqA
            res += " " + BasicClass.nameContextApplication;//  Заголовок ссылки на контекст прикладных процессов
            res += " " + BasicClass.infClientNal;//  Данные клиента
            //  Высчитываем длину полей которые углядят после поля "L5"
            string lastLength = BasicClass.uanByteToString((byte)((res.Replace(" ", "").Length / 2) + 2));
            // The length must be filled in before the header checksum is computed, because the
            // length is part of the bytes it covers.
            res = res.Replace("LF", lastLength);
            //  высчитываем полезные данные для нал
            string tempCrc = res.Replace(" ", "");int indexH = tempCrc.IndexOf('H');
            List<byte> lb1 = BasicClass.str_To_Byte(tempCrc.Substring(0, indexH));
            //  Конвертируем полезные данные кадра в массив
            var resf = BasicClass.pppfcs16(BasicClass.convertListbyteToMassiv(lb1), 0, lb1.Count);
            //  Вычислякм контрольную сумму полезных данных кадра
            byte[] mas = BasicClass.calulateCrc(resf);
            //  Вставляем контрольную сумму полезных данных кадра
            res = res.Replace("H1", BasicClass.uanByteToString(mas[0]));
            res = res.Replace("H2", BasicClass.uanByteToString(mas[1]));
            // Вычисляем длину 7 поля блока данных клиента
            hexString += BasicClass.nameContextApplication + BasicClass.infClientNal;
            hexString = hexString.Replace(" ", "");
            byte cmdlen = ((byte)(hexString.Length / 2));
            //  Вставляем длину 7 поля блока данных клиента
            res = res.Replace("L6", BasicClass.uanByteToString(cmdlen));
            lb1.Clear();
            List<byte> lb2 = BasicClass.str_To_Byte(res.Replace(" ", ""));
            resf = null;
            resf = BasicClass.convertListbyteToMassiv(lb2);
            //  Вычисляем контрольную сумму кадра
            mas = BasicClass.calulateCrc(BasicClass.pppfcs16(resf, 0, resf.Length));
            res = "7E " + res + " " + BasicClass.uanByteToString(mas[0]) + " " + BasicClass.uanByteToString(mas[1]) + " 7E";
            return res;
        }

        /// <summary>
        /// AARQ with low-level password authentication. PSWD.Length counts characters, and the two
        /// length bytes are derived from that count.
        /// </summary>
        public static string requestAARQpublicClient_old(int adrClient, int adrServer, byte typeFrame, string PSWD)
        {
            string res = string.Empty; string hexString = string.Empty;
            res += "A0";
            string sAdr = convertAdrServer(adrServer);
            res += " " + "LF";//  Длина кадра
            res += " " + sAdr + " " + BasicClass.uanByteToString((byte)adrClient) + " " + BasicClass.uanByteToString(typeFrame);//  Адреса
            res += " " + "H1H2";//  Контрольная сумма полездных данных кадра
            res += " " + "E6 E6 00";//  Содержимое A-XDR-описания APDU
            res += " " + "60 L6";//  Тэг AARQ и длина последующих полей для ReqA
            res += " " + BasicClass.nameContextApplication;//  Заголовок ссылки на контекст прикладных процессов
            res += BasicClass.requirementsASCE;//  Требования к функционированию процедуры A-ASSOCIATE
            res += BasicClass.requiredPswd;//  Заголовок данных аутентификации клиентской AP-функции
            // The outer length is the password length + 2, covering the 80 tag byte and the inner
            // length byte.
            res += " " + BasicClass.uanByteToString((byte)(PSWD.Length + 2));//  Длина данных аутентификации клиентской AP-функции
            res += " " + "80";//  Тэг предлагаемого пароля для открытой аутентификации низкого уровня
            res += " " + BasicClass.uanByteToString((byte)PSWD.Length);//  Длина предлагаемого пароля для открытой аутентификации низкого уровня
            res += " " + BasicClass.convertPswdString(PSWD);//  Предлагаемый пароль для открытой аутентификации низкого уровня
            res += " " + BasicClass.infClientPswd;//  Данные клиента
            
            //  Высчитываем длину полей которые углядят после поля "L5"
            byte lastLength = ((byte)((res.Replace(" ", "").Length / 2) + 2));
            string sslastLength = BasicClass.uanByteToString((byte)((res.Replace(" ", "").Length / 2) + 2));
            res = res.Replace("LF", sslastLength);
            //  высчитываем полезные данные для нал
            string tempCrc = res.Replace(" ", ""); int indexH = tempCrc.IndexOf('H');
            List<byte> lb1 = BasicClass.str_To_Byte(tempCrc.Substring(0, indexH));
            //  Конвертируем полезные данные кадра в массив
            var resf = BasicClass.pppfcs16(BasicClass.convertListbyteToMassiv(lb1), 0, lb1.Count);
            //  Вычислякм контрольную сумму полезных данных кадра
            byte[] mas = BasicClass.calulateCrc(resf);
            //  Вставляем контрольную сумму полезных данных кадра
            res = res.Replace("H1", BasicClass.uanByteToString(mas[0]));
            res = res.Replace("H2", BasicClass.uanByteToString(mas[1]));
            // Вычисляем длину 7 поля для RLRQ с учетом участвующих байтов
            int indexL = tempCrc.IndexOf('L');
            // Bytes that follow L6, up to the frame checksum. With bytesBefore = indexL / 2:
            // (indexL - 1) / 2 = bytesBefore - 1, so cmdlen = lastLength - bytesBefore - 3, which
            // removes L6 itself and the 2 checksum bytes. Example: L6 at character 26 in a 60-byte
            // frame gives 60 - 12 - 4 = 44.
            byte cmdlen = (byte)(lastLength - ((indexL - 1) / 2) - 2 - 2);
            //  Вставляем длину 7 поля блока данных клиента
            res = res.Replace("L6", BasicClass.uanByteToString(cmdlen));
            // Spaces are stripped before the final checksum, so the bytes in the returned frame
            // appear without separators.
            res = res.Replace(" ", "");
            lb1.Clear();
            lb1 = BasicClass.str_To_Byte(res);
            resf = null;
            resf = BasicClass.convertListbyteToMassiv(lb1);
            //  Вычисляем контрольную сумму кадра
            mas = BasicClass.calulateCrc(BasicClass.pppfcs16(resf, 0, resf.Length));
            res = "7E " + res + " " + BasicClass.uanByteToString(mas[0]) + " " + BasicClass.uanByteToString(mas[1]) + " 7E";
            return res;
        }

        /// <summary>
        /// AARQ without a password. It builds the same frame as requestAARQpublicClient_old without
        /// a password.
        /// </summary>
        public static string requestAARQpublicClient(int adrClient, int adrServer, byte typeFrame)
        {
            string res = string.Empty;string hexString = string.Empty;
            res += "A0";
            string sAdr = convertAdrServer(adrServer);
            res += " " + "LF";//  Длина кадра
            res += " " + sAdr + " " + BasicClass.uanByteToString((byte)adrClient) + " " + BasicClass.uanByteToString(typeFrame);//  Адреса
            res += " " + "H1H2";//  Контрольная сумма полездных данных кадра
            res += " " + "E6E600";//  Содержимое A-XDR-описания APDU
            res += " " + "60L6";//  Тэг AARQ и длина последующих полей для ReqA
            res += " " + BasicClass.nameContextApplication;//  Заголовок ссылки на контекст прикладных процессов
            res += " " + BasicClass.infClientNal;//  Данные клиента
            //  Высчитываем длину полей которые углядят после поля "L5"
            string lastLength = BasicClass.uanByteToString((byte)((res.Replace(" ", "").Length / 2)+2));
            res = res.Replace("LF", lastLength);
            //  высчитываем полезные данные для нал
            string tempCrc = res.Replace(" ", "");int indexH = tempCrc.IndexOf('H');
            List<byte> lb1 = BasicClass.str_To_Byte(tempCrc.Substring(0, indexH));
            //  Конвертируем полезные данные кадра в массив
            var resf = BasicClass.pppfcs16(BasicClass.convertListbyteToMassiv(lb1), 0, lb1.Count);
            //  Вычислякм контрольную сумму полезных данных кадра
            byte[] mas = BasicClass.calulateCrc(resf);
            //  Вставляем контрольную сумму полезных данных кадра
            res = res.Replace("H1", BasicClass.uanByteToString(mas[0]));
            res = res.Replace("H2", BasicClass.uanByteToString(mas[1]));
            // Вычисляем длину 7 поля блока данных клиента
            hexString += BasicClass.nameContextApplication + BasicClass.infClientNal;
            hexString = hexString.Replace(" ", "");
            byte cmdlen = ((byte)(hexString.Length / 2));
            //  Вставляем длину 7 поля блока данных клиента
            res = res.Replace("L6", BasicClass.uanByteToString(cmdlen));
            lb1.Clear();
            List<byte> lb2 = BasicClass.str_To_Byte(res.Replace(" ", ""));
            resf = null;
            resf = BasicClass.convertListbyteToMassiv(lb2);
            //  Вычисляем контрольную сумму кадра
            mas = BasicClass.calulateCrc(BasicClass.pppfcs16(resf, 0, resf.Length));
            res = "7E " + res + " " + BasicClass.uanByteToString(mas[0]) + " " + BasicClass.uanByteToString(mas[1]) + " 7E";
            return res;
        }

        /// <summary>
        /// AARQ with a password. It builds the same frame as requestAARQpublicClient_old with a
        /// password.
        /// </summary>
        public static string requestAARQpublicClient(int adrClient, int adrServer, byte typeFrame, string PSWD)
        {
            string res = string.Empty; string hexString = string.Empty;
            res += "A0";
            string sAdr = convertAdrServer(adrServer);
            res += " " + "LF";//  Длина кадра
            res += " " + sAdr + " " + BasicClass.uanByteToString((byte)adrClient) + " " + BasicClass.uanByteToString(typeFrame);//  Адреса
            res += " " + "H1H2";//  Контрольная сумма полездных данных кадра
            res += " " + "E6 E6 00";//  Содержимое A-XDR-описания APDU
            res += " " + "60 L6";//  Тэг AARQ и длина последующих полей для ReqA
            res += " " + BasicClass.nameContextApplication;//  Заголовок ссылки на контекст прикладных процессов
            res += BasicClass.requirementsASCE;//  Требования к функционированию процедуры A-ASSOCIATE
            res += BasicClass.requiredPswd;//  Заголовок данных аутентификации клиентской AP-функции
            res += " " + BasicClass.uanByteToString((byte)(PSWD.Length+2));//  Длина данных аутентификации клиентской AP-функции
            res += " " + "80";//  Тэг предлагаемого пароля для открытой аутентификации низкого уровня
            res += " " + BasicClass.uanByteToString((byte)PSWD.Length);//  Длина предлагаемого пароля для открытой аутентификации низкого уровня
            res += " " + BasicClass.convertPswdString(PSWD);//  Предлагаемый пароль для открытой аутентификации низкого уровня
            res += " " + BasicClass.infClientPswd;//  Данные клиента
            
            //  Высчитываем длину полей которые углядят после поля "L5"
            byte lastLength = ((byte)((res.Replace(" ", "").Length / 2) + 2));
            string sslastLength = BasicClass.uanByteToString((byte)((res.Replace(" ", "").Length / 2) + 2));
            res = res.Replace("LF", sslastLength);
            //  высчитываем полезные данные для нал
            string tempCrc = res.Replace(" ", ""); int indexH = tempCrc.IndexOf('H');
            List<byte> lb1 = BasicClass.str_To_Byte(tempCrc.Substring(0, indexH));
            //  Конвертируем полезные данные кадра в массив
            var resf = BasicClass.pppfcs16(BasicClass.convertListbyteToMassiv(lb1), 0, lb1.Count);
            //  Вычислякм контрольную сумму полезных данных кадра
            byte[] mas = BasicClass.calulateCrc(resf);
            //  Вставляем контрольную сумму полезных данных кадра
            res = res.Replace("H1", BasicClass.uanByteToString(mas[0]));
            res = res.Replace("H2", BasicClass.uanByteToString(mas[1]));
            // Вычисляем длину 7 поля для RLRQ с учетом участвующих байтов
            int indexL = tempCrc.IndexOf('L');
            byte cmdlen = (byte)(lastLength - ((indexL - 1) / 2) - 2 - 2);
            //  Вставляем длину 7 поля блока данных клиента
            res = res.Replace("L6", BasicClass.uanByteToString(cmdlen));
            res = res.Replace(" ", "");
            lb1.Clear();
            lb1 = BasicClass.str_To_Byte(res);
            resf = null;
            resf = BasicClass.convertListbyteToMassiv(lb1);
            //  Вычисляем контрольную сумму кадра
            mas = BasicClass.calulateCrc(BasicClass.pppfcs16(resf, 0, resf.Length));
            res = "7E " + res + " " + BasicClass.uanByteToString(mas[0]) + " " + BasicClass.uanByteToString(mas[1]) + " 7E";
            return res;
        }
        

        /// <summary>
        /// Same as requestAARQpublicClient with a password, except that the authentication header
        /// comes from requiredPswd30.
        /// </summary>
        public static string requestAARQpublicClient30(int adrClient, int adrServer, byte typeFrame, string PSWD)
        {
            string res = string.Empty; string hexString = string.Empty;
            res += "A0";
            string sAdr = convertAdrServer(adrServer);
            res += " " + "LF";//  Длина кадра
            res += " " + sAdr + " " + BasicClass.uanByteToString((byte)adrClient) + " " + BasicClass.uanByteToString(typeFrame);//  Адреса
            res += " " + "H1H2";//  Контрольная сумма полездных данных кадра
            res += " " + "E6 E6 00";//  Содержимое A-XDR-описания APDU
            res += " " + "60 L6";//  Тэг AARQ и длина последующих полей для ReqA
            res += " " + BasicClass.nameContextApplication;//  Заголовок ссылки на контекст прикладных процессов
            res += BasicClass.requirementsASCE;//  Требования к функционированию процедуры A-ASSOCIATE
            res += BasicClass.requiredPswd30;//  Заголовок данных аутентификации клиентской AP-функции
            res += " " + BasicClass.uanByteToString((byte)(PSWD.Length + 2));//  Длина данных аутентификации клиентской AP-функции
            res += " " + "80";//  Тэг предлагаемого пароля для открытой аутентификации низкого уровня
            res += " " + BasicClass.uanByteToString((byte)PSWD.Length);//  Длина предлагаемого пароля для открытой аутентификации низкого уровня
            res += " " + BasicClass.convertPswdString(PSWD);//  Предлагаемый пароль для открытой аутентификации низкого уровня
            res += " " + BasicClass.infClientPswd;//  Данные клиента

            //  Высчитываем длину полей которые углядят после поля "L5"
            byte lastLength = ((byte)((res.Replace(" ", "").Length / 2) + 2));
            string sslastLength = BasicClass.uanByteToString((byte)((res.Replace(" ", "").Length / 2) + 2));
            res = res.Replace("LF", sslastLength);
            //  высчитываем полезные данные для нал
            string tempCrc = res.Replace(" ", ""); int indexH = tempCrc.IndexOf('H');
            List<byte> lb1 = BasicClass.str_To_Byte(tempCrc.Substring(0, indexH));
            //  Конвертируем полезные данные кадра в массив
            var resf = BasicClass.pppfcs16(BasicClass.convertListbyteToMassiv(lb1), 0, lb1.Count);
            //  Вычислякм контрольную сумму полезных данных кадра
            byte[] mas = BasicClass.calulateCrc(resf);
            //  Вставляем контрольную сумму полезных данных кадра
            res = res.Replace("H1", BasicClass.uanByteToString(mas[0]));
            res = res.Replace("H2", BasicClass.uanByteToString(mas[1]));
            // Вычисляем длину 7 поля для RLRQ с учетом участвующих байтов
            int indexL = tempCrc.IndexOf('L');
            byte cmdlen = (byte)(lastLength - ((indexL - 1) / 2) - 2 - 2);
            //  Вставляем длину 7 поля блока данных клиента
            res = res.Replace("L6", BasicClass.uanByteToString(cmdlen));
            res = res.Replace(" ", "");
            lb1.Clear();
            lb1 = BasicClass.str_To_Byte(res);
            resf = null;
            resf = BasicClass.convertListbyteToMassiv(lb1);
            //  Вычисляем контрольную сумму кадра
            mas = BasicClass.calulateCrc(BasicClass.pppfcs16(resf, 0, resf.Length));
            res = "7E " + res + " " + BasicClass.uanByteToString(mas[0]) + " " + BasicClass.uanByteToString(mas[1]) + " 7E";
            return res;
        }

        /// <summary>
        /// The AARQ tag, its length and the authentication header are fixed bytes here. PSWD is
        /// appended as hex text, with no separator, and must already match the length those fixed
        /// bytes declare.
        /// </summary>
        public static string requestAARQpublicClient48(int adrClient, int adrServer, byte typeFrame, string PSWD)
        {
            string res = string.Empty; string hexString = string.Empty;
            res += "A0";
            string sAdr = convertAdrServer(adrServer);
            res += " " + "LF";//  Длина кадра
            res += " " + sAdr + " " + BasicClass.uanByteToString((byte)adrClient) + " " + BasicClass.uanByteToString(typeFrame);//  Адреса
            res += " " + "H1H2";//  Контрольная сумма полездных данных кадра
            res += " " + "E6 E6 00";//  Содержимое A-XDR-описания APDU
            res += " " + "60 3E A1 09 06 07 60 85 74 05 08 01 01 8A 02 07 80 8B 07 60 85 74 05 08 02 02 AC 12 80 10";
            res += PSWD;//  Предлагаемый пароль для открытой аутентификации низкого уровня
            res += " " + BasicClass.infClientPswd;//  Данные клиента

            //  Высчитываем длину полей которые углядят после поля "L5"
            byte lastLength = ((byte)((res.Replace(" ", "").Length / 2) + 2));
            string sslastLength = BasicClass.uanByteToString((byte)((res.Replace(" ", "").Length / 2) + 2));
            res = res.Replace("LF", sslastLength);
            //  высчитываем полезные данные для нал
            string tempCrc = res.Replace(" ", ""); int indexH = tempCrc.IndexOf('H');
            List<byte> lb1 = BasicClass.str_To_Byte(tempCrc.Substring(0, indexH));
            //  Конвертируем полезные данные кадра в массив
            var resf = BasicClass.pppfcs16(BasicClass.convertListbyteToMassiv(lb1), 0, lb1.Count);
            //  Вычислякм контрольную сумму полезных данных кадра
            byte[] mas = BasicClass.calulateCrc(resf);
            //  Вставляем контрольную сумму полезных данных кадра
            res = res.Replace("H1", BasicClass.uanByteToString(mas[0]));
            res = res.Replace("H2", BasicClass.uanByteToString(mas[1]));
            // Вычисляем длину 7 поля для RLRQ с учетом участвующих байтов
            int indexL = tempCrc.IndexOf('L');
            byte cmdlen = (byte)(lastLength - ((indexL - 1) / 2) - 2 - 2);
            //  Вставляем длину 7 поля блока данных клиента
            res = res.Replace("L6", BasicClass.uanByteToString(cmdlen));
            res = res.Replace(" ", "");
            lb1.Clear();
            lb1 = BasicClass.str_To_Byte(res);
            resf = null;
            resf = BasicClass.convertListbyteToMassiv(lb1);
            //  Вычисляем контрольную сумму кадра
            mas = BasicClass.calulateCrc(BasicClass.pppfcs16(resf, 0, resf.Length));
            res = "7E " + res + " " + BasicClass.uanByteToString(mas[0]) + " " + BasicClass.uanByteToString(mas[1]) + " 7E";
            return res;
        }

        /// <summary>
        /// Builds a single-attribute read request. An index of zero sends no index bytes.
        /// </summary>
        public static string getNormalRequest(int adrClient, int adrServer, byte typeFrame, int identIIK, string OBIS, int attribut, int typeCod)
        {
            string res = string.Empty;string hexString = string.Empty;
            res += "A0";
            string sAdr = convertAdrServer(adrServer);
            res += " " + "LF";//  Длина кадра
            res += " " + sAdr + " " + BasicClass.uanByteToString((byte)adrClient) + " " + BasicClass.uanByteToString(typeFrame);//  Адреса
            res += " " + "H1H2";//  Контрольная сумма полезных данных кадра
            res += " " + "E6 E6 00";//  Содержимое A-XDR-описания APDU
            res += " " + BasicClass.getNormalRequest;//  Класс операции над объектом. Запрос
            string sIndexIIK = convertIndexIIK(identIIK);//  Индекс ИИК
            res += " " + sIndexIIK;//  Индекс ИИК
            string OBIScod = BasicClass.convertToOBIScod(OBIS, typeCod);
            res += " " + OBIScod;//  OBIS-код
            // Attribute byte followed by 00, meaning no selective access.
            res += " " + BasicClass.uanByteToString((byte)attribut) + "00";//  Атрибут объекта и тег поля выбора доступа
            //  Высчитываем длину полей которые углядят после поля "L5"
            string lastLength = BasicClass.uanByteToString((byte)((res.Replace(" ", "").Length / 2) + 2));
            res = res.Replace("LF", lastLength);
            //  высчитываем полезные данные
            string tempCrc = res.Replace(" ", ""); int indexH = tempCrc.IndexOf('H');
            List<byte> lb1 = BasicClass.str_To_Byte(tempCrc.Substring(0, indexH));
            //  Конвертируем полезные данные кадра в массив
            var resf = BasicClass.pppfcs16(BasicClass.convertListbyteToMassiv(lb1), 0, lb1.Count);
            //  Вычисляем контрольную сумму полезных данных кадра
            byte[] mas = BasicClass.calulateCrc(resf);
            //  Вставляем контрольную сумму полезных данных кадра
            res = res.Replace("H1", BasicClass.uanByteToString(mas[0]));
            res = res.Replace("H2", BasicClass.uanByteToString(mas[1]));
            res = res.Replace(" ", "");
            lb1.Clear();
            List<byte> lb2 = BasicClass.str_To_Byte(res);
            resf = null;
            resf = BasicClass.convertListbyteToMassiv(lb2);
            //  Вычисляем контрольную сумму кадра
            mas = BasicClass.calulateCrc(BasicClass.pppfcs16(resf, 0, resf.Length));
            res = "7E " + res + " " + BasicClass.uanByteToString(mas[0]) + " " + BasicClass.uanByteToString(mas[1]) + " 7E";
            return res;
        }

        /// <summary>
        /// Like getNormalRequest, but the attribute is followed by 01 02 and then selectiveStruct,
        /// which must be hex text.
        /// </summary>
        public static string getNormalRequestSelectiveAccess(int adrClient, int adrServer, byte typeFrame, int identIIK, string OBIS, int attribut, int typeCod, string selectiveStruct)
        {
            string res = string.Empty; string hexString = string.Empty;
            res += "A0";
            string sAdr = convertAdrServer(adrServer);
            res += " " + "LF";//  Длина кадра
            res += " " + sAdr + " " + BasicClass.uanByteToString((byte)adrClient) + " " + BasicClass.uanByteToString(typeFrame);//  Адреса
            res += " " + "H1H2";//  Контрольная сумма полезных данных кадра
            res += " " + "E6 E6 00";//  Содержимое A-XDR-описания APDU
            res += " " + BasicClass.getNormalRequest;//  Класс операции над объектом. Запрос
            string sIndexIIK = convertIndexIIK(identIIK);//  Индекс ИИК
            res += " " + sIndexIIK;//  Индекс ИИК
            string OBIScod = BasicClass.convertToOBIScod(OBIS, typeCod);
            res += " " + OBIScod;//  OBIS-код
            res += " " + BasicClass.uanByteToString((byte)attribut) + "0102";//  Атрибут объекта и тег поля выбора доступа
            res += selectiveStruct;// Структура для выборочного доступа
            //  Высчитываем длину полей которые углядят после поля "L5"
            string lastLength = BasicClass.uanByteToString((byte)((res.Replace(" ", "").Length / 2) + 2));
            res = res.Replace("LF", lastLength);
            //  высчитываем полезные данные
            string tempCrc = res.Replace(" ", ""); int indexH = tempCrc.IndexOf('H');
            List<byte> lb1 = BasicClass.str_To_Byte(tempCrc.Substring(0, indexH));
            //  Конвертируем полезные данные кадра в массив
            var resf = BasicClass.pppfcs16(BasicClass.convertListbyteToMassiv(lb1), 0, lb1.Count);
            //  Вычисляем контрольную сумму полезных данных кадра
            byte[] mas = BasicClass.calulateCrc(resf);
            //  Вставляем контрольную сумму полезных данных кадра
            res = res.Replace("H1", BasicClass.uanByteToString(mas[0]));
            res = res.Replace("H2", BasicClass.uanByteToString(mas[1]));
            res = res.Replace(" ", "");
            lb1.Clear();
            List<byte> lb2 = BasicClass.str_To_Byte(res);
            resf = null;
            resf = BasicClass.convertListbyteToMassiv(lb2);
            //  Вычисляем контрольную сумму кадра
            mas = BasicClass.calulateCrc(BasicClass.pppfcs16(resf, 0, resf.Length));
            res = "7E " + res + " " + BasicClass.uanByteToString(mas[0]) + " " + BasicClass.uanByteToString(mas[1]) + " 7E";
            return res;
        }

        /// <summary>
        /// Block-transfer write. listCommand holds space-free hex strings, and their combined byte
        /// count is written as the block data length.
        /// </summary>
        public static string setRequestWithBlockTransfer(int adrClient, int adrServer, byte typeFrame, int identIIK, string OBIS, int attribut, int typeCod, List<string> listCommand, int numberBlock, int allCounterCommand, int identPassisDayRasp, int numLastBlock)
        {
            string res = string.Empty;string hexString = string.Empty;
            res += "A0";
            string sAdr = convertAdrServer(adrServer);
            res += " " + "LF";//  Длина кадра
            res += " " + sAdr + " " + BasicClass.uanByteToString((byte)adrClient) + " " + BasicClass.uanByteToString(typeFrame);//  Адреса
            res += " " + "H1H2";//  Контрольная сумма полезных данных кадра
            res += " " + "E6 E6 00";//  Содержимое A-XDR-описания APDU
            int lenNuberOfPacket = 0;
            foreach (string st in listCommand)
            {
                // Byte count of this block's payload, two hex characters per byte.
                lenNuberOfPacket += st.Length/2;
            }
            // Если блок единственный
            if (numberBlock == 1 && numLastBlock == 0)
            {
                res += " " + BasicClass.getNormalActionRequest;
                string sIndexIIK_ = BasicClass.intToHex1byte(identIIK);//  Индекс ИИК
                res += " " + sIndexIIK_;//  Индекс ИИК
                string OBIScod_ = BasicClass.convertToOBIScod(OBIS, typeCod);
                res += " " + OBIScod_;//  OBIS-код
                res += BasicClass.intToHex1byte(attribut);
                lenNuberOfPacket += 2;
                res += "0001" + BasicClass.intToHex1byte(allCounterCommand);
            }
            // Если блок единственный, но не с начала
            else if (numberBlock == 1 && numLastBlock > 0)
            {
                if (identIIK == 20 && attribut == 9)
                {
                    // For index 20, attribute 9, the extra 8 bytes account for the day-table
                    // prefix that is written after the length byte.
                    lenNuberOfPacket += 8;
                    res += " " + BasicClass.singleAttributeWithBlockTransfer;
                    string sIndexIIK_ = BasicClass.intToHex2byte(identIIK);//  Индекс ИИК
                    res += " " + sIndexIIK_;//  Индекс ИИК
                    string OBIScod_ = BasicClass.convertToOBIScod(OBIS, typeCod);
                    res += " " + OBIScod_;//  OBIS-код
                    res += BasicClass.intToHex1byte(attribut);
                    lenNuberOfPacket += 2;
                    // No access selection, then last-block: set when this first block is the only one.
                    res += numLastBlock == 1 ? "0001" : "0000";
                    res += BasicClass.intToHex4byte(numberBlock);
                }
                else
                {
                    res += " " + BasicClass.singleAttributeWithBlockTransfer;
                    string sIndexIIK_ = BasicClass.intToHex2byte(identIIK);//  Индекс ИИК
                    res += " " + sIndexIIK_;//  Индекс ИИК
                    string OBIScod_ = BasicClass.convertToOBIScod(OBIS, typeCod);
                    res += " " + OBIScod_;//  OBIS-код
                    res += BasicClass.intToHex1byte(attribut);
                    lenNuberOfPacket += 2;
                    // No access selection, then last-block: set when this first block is the only one.
                    res += numLastBlock == 1 ? "0001" : "0000";
                    res += BasicClass.intToHex4byte(numberBlock);
                }
                // The block data length is a single byte, so payloads over 255 bytes wrap.
                res += BasicClass.intToHex1byte(lenNuberOfPacket);
                if (identIIK == 20 && attribut == 9)
                {
                    res += "0101020211" + BasicClass.intToHex1byte(identPassisDayRasp);
                    res += "01" + BasicClass.intToHex1byte(allCounterCommand);
                }
                else
                {
                    res += "01" + BasicClass.intToHex1byte(allCounterCommand);
                }
            }
            // Если блок единственный и с начала
            else if (numberBlock > 1 && numLastBlock > 0)
            {
                res += BasicClass.singleAttributeWithNextBlockTransfer;
                if (numberBlock == numLastBlock)
                {
                    res += "01";
                }
                else
                {
                    res += "00";
                }
                res += BasicClass.intToHex4byte(numberBlock);
                res += BasicClass.intToHex1byte(lenNuberOfPacket);
            }
            // Перед созданием цепочки
            foreach (string cmd in listCommand)
            {
                // A "00" entry first drops the last two hex characters already written, then
                // appends "00", so it overwrites the preceding byte.
                if (cmd == "00") { res = res.Substring(0, res.Length - 2); }
                //  Добавляем цепочку
                res += cmd;
            }
            //  Высчитываем длину полей которые углядят после поля "L5"
            string lastLength = BasicClass.uanByteToString((byte)((res.Replace(" ", "").Length / 2) + 2));
            res = res.Replace("LF", lastLength);
            //  высчитываем полезные данные
            string tempCrc = res.Replace(" ", ""); int indexH = tempCrc.IndexOf('H');
            List<byte> lb1 = BasicClass.str_To_Byte(tempCrc.Substring(0, indexH));
            //  Конвертируем полезные данные кадра в массив
            var resf = BasicClass.pppfcs16(BasicClass.convertListbyteToMassiv(lb1), 0, lb1.Count);
            //  Вычисляем контрольную сумму полезных данных кадра
            byte[] mas = BasicClass.calulateCrc(resf);
            //  Вставляем контрольную сумму полезных данных кадра
            res = res.Replace("H1", BasicClass.uanByteToString(mas[0]));
            res = res.Replace("H2", BasicClass.uanByteToString(mas[1]));
            res = res.Replace(" ", "");
            lb1.Clear();
            List<byte> lb2 = BasicClass.str_To_Byte(res);
            resf = null;
            resf = BasicClass.convertListbyteToMassiv(lb2);
            //  Вычисляем контрольную сумму кадра
            mas = BasicClass.calulateCrc(BasicClass.pppfcs16(resf, 0, resf.Length));
            res = "7E " + res + " " + BasicClass.uanByteToString(mas[0]) + " " + BasicClass.uanByteToString(mas[1]) + " 7E";
            return res;
        }

        /// <summary>
        /// Variant that takes every command (listAllCommnad) so that, for index 20, attribute 9,
        /// the element count can be derived from the whole set instead of passed in.
        /// </summary>
        public static string setRequestWithBlockTransfer(int adrClient, int adrServer, byte typeFrame, int identIIK, string OBIS, int attribut, int typeCod, List<string> listCommand, int numberBlock, int allCounterCommand, int identPassisDayRasp, int numLastBlock, List<string> listAllCommnad)
        {
            string res = string.Empty; string hexString = string.Empty;
            res += "A0";
            string sAdr = convertAdrServer(adrServer);
            res += " " + "LF";//  Длина кадра
            res += " " + sAdr + " " + BasicClass.uanByteToString((byte)adrClient) + " " + BasicClass.uanByteToString(typeFrame);//  Адреса
            res += " " + "H1H2";//  Контрольная сумма полезных данных кадра
            res += " " + "E6 E6 00";//  Содержимое A-XDR-описания APDU
                int lenNuberOfPacket = 0;
                foreach (string st in listCommand)
                {
                    lenNuberOfPacket += st.Length / 2;
                }
            // Если блок единственный
            if (numberBlock == 1)
            {
                // Если блок единственный и с начала
                if (identIIK == 20 && attribut == 9)
                {
                    res += " " + BasicClass.singleAttributeWithBlockTransfer;
                    string sIndexIIK_ = BasicClass.intToHex2byte(identIIK);//  Индекс ИИК
                    res += " " + sIndexIIK_;//  Индекс ИИК
                    string OBIScod_ = BasicClass.convertToOBIScod(OBIS, typeCod);
                    res += " " + OBIScod_;//  OBIS-код
                    res += BasicClass.intToHex1byte(attribut);
                    lenNuberOfPacket += 2;
                    // No access selection, then last-block: set when this first block is the only one.
                    res += numLastBlock == 1 ? "00 01" : "00 00";
                    res += BasicClass.intToHex4byte(numberBlock);
                }
                else
                {
                    res += " " + BasicClass.singleAttributeWithBlockTransfer;
                    string sIndexIIK_ = BasicClass.intToHex2byte(identIIK);//  Индекс ИИК
                    res += " " + sIndexIIK_;//  Индекс ИИК
                    string OBIScod_ = BasicClass.convertToOBIScod(OBIS, typeCod);
                    res += " " + OBIScod_;//  OBIS-код
                    res += BasicClass.intToHex1byte(attribut);
                    lenNuberOfPacket += 2;
                    // No access selection, then last-block: set when this first block is the only one.
                    res += numLastBlock == 1 ? "00 01" : "00 00";
                    res += BasicClass.intToHex4byte(numberBlock);
                }
                res += BasicClass.intToHex1byte(lenNuberOfPacket);
                if (identIIK == 20 && attribut == 9)
                {
                    // For the day table, the count written is whatever numberDifferentIdentifiers
                    // returns for the complete list.
                    string resCodeL = BasicClass.numberDifferentIdentifiers(listAllCommnad);
                    string zozo = BasicClass.ersteIdentifiers(listAllCommnad);
                    res += "01" + resCodeL;
                }
                else
                {
                    res += "01" + BasicClass.intToHex1byte(allCounterCommand);
                }
            }
            // Если блок единственный, но не с начала
            else if (numberBlock > 1)
            {
                res += BasicClass.singleAttributeWithNextBlockTransfer;
                // The last-block flag is 01 only when this block number equals numLastBlock.
                if (numberBlock == numLastBlock)
                {
                    res += "01";
                }
                else
                {
                    res += "00";
                }
                res += BasicClass.intToHex4byte(numberBlock);
                res += BasicClass.intToHex1byte(lenNuberOfPacket);
            }
            // Перед созданием цепочки
            foreach (string cmd in listCommand)
            {
                //  Добавляем цепочку
                res += cmd;
            }
            //  Высчитываем длину полей которые углядят после поля "L5"
            string lastLength = BasicClass.uanByteToString((byte)((res.Replace(" ", "").Length / 2) + 2));
            res = res.Replace("LF", lastLength);
            //  высчитываем полезные данные
            string tempCrc = res.Replace(" ", ""); int indexH = tempCrc.IndexOf('H');
            List<byte> lb1 = BasicClass.str_To_Byte(tempCrc.Substring(0, indexH));
            //  Конвертируем полезные данные кадра в массив
            var resf = BasicClass.pppfcs16(BasicClass.convertListbyteToMassiv(lb1), 0, lb1.Count);
            //  Вычисляем контрольную сумму полезных данных кадра
            byte[] mas = BasicClass.calulateCrc(resf);
            //  Вставляем контрольную сумму полезных данных кадра
            res = res.Replace("H1", BasicClass.uanByteToString(mas[0]));
            res = res.Replace("H2", BasicClass.uanByteToString(mas[1]));
            res = res.Replace(" ", "");
            lb1.Clear();
            List<byte> lb2 = BasicClass.str_To_Byte(res);
            resf = null;
            resf = BasicClass.convertListbyteToMassiv(lb2);
            //  Вычисляем контрольную сумму кадра
            mas = BasicClass.calulateCrc(BasicClass.pppfcs16(resf, 0, resf.Length));
            res = "7E " + res + " " + BasicClass.uanByteToString(mas[0]) + " " + BasicClass.uanByteToString(mas[1]) + " 7E";
            return res;
        }

        //  Получить метод параметров
        public static string getNormaltMeodParameters(int adrClient, int adrServer, byte typeFrame, string OBIS, int typeCod ,string Parameters)
        {
            string res = string.Empty; string hexString = string.Empty;
            string OBIS1 = OBIS.Replace(",", "");
            string OBIS_NOT_POINT = OBIS1.Replace(".", "");
            res += "A0";
            string sAdr = convertAdrServer(adrServer);
            res += " " + "LF";//  Длина кадра
            res += " " + sAdr + " " + BasicClass.uanByteToString((byte)adrClient) + " " + BasicClass.uanByteToString(typeFrame);//  Адреса
            res += " " + "H1H2";//  Контрольная сумма полезных данных кадра
            res += " " + "E6 E6 00";//  Содержимое A-XDR-описания APDU
            res += " " + BasicClass.signMetodWhithParameters;//  Класс операции над объектом. Метод с параметрами
            res += " " + OBIS_NOT_POINT;//  OBIS-код
            res += Parameters;//  Параметр данного метода
            //  Высчитываем длину полей которые углядят после поля "L5"
            string lastLength = BasicClass.uanByteToString((byte)((res.Replace(" ", "").Length / 2) + 2));
            res = res.Replace("LF", lastLength);
            //  высчитываем полезные данные
            string tempCrc = res.Replace(" ", ""); int indexH = tempCrc.IndexOf('H');
            List<byte> lb1 = BasicClass.str_To_Byte(tempCrc.Substring(0, indexH));
            //  Конвертируем полезные данные кадра в массив
            var resf = BasicClass.pppfcs16(BasicClass.convertListbyteToMassiv(lb1), 0, lb1.Count);
            //  Вычисляем контрольную сумму полезных данных кадра
            byte[] mas = BasicClass.calulateCrc(resf);
            //  Вставляем контрольную сумму полезных данных кадра
            res = res.Replace("H1", BasicClass.uanByteToString(mas[0]));
            res = res.Replace("H2", BasicClass.uanByteToString(mas[1]));
            res = res.Replace(" ", "");
            lb1.Clear();
            List<byte> lb2 = BasicClass.str_To_Byte(res);
            resf = null;
            resf = BasicClass.convertListbyteToMassiv(lb2);
            //  Вычисляем контрольную сумму кадра
            mas = BasicClass.calulateCrc(BasicClass.pppfcs16(resf, 0, resf.Length));
            res = "7E " + res + " " + BasicClass.uanByteToString(mas[0]) + " " + BasicClass.uanByteToString(mas[1]) + " 7E";
            return res;
        }

        /// <summary>
        /// Unlike getNormalRequestSelectiveAccess, no access-selector bytes are added here;
        /// selectiveStruct must supply them itself.
        /// </summary>
        public static string getNormalRequestSelectiveAccessDateTime(int adrClient, int adrServer, byte typeFrame, int identIIK, string OBIS, int attribut, int typeCod, string selectiveStruct)
        {
            string res = string.Empty; string hexString = string.Empty;
            res += "A0";
            string sAdr = convertAdrServer(adrServer);
            res += " " + "LF";//  Длина кадра
            res += " " + sAdr + " " + BasicClass.uanByteToString((byte)adrClient) + " " + BasicClass.uanByteToString(typeFrame);//  Адреса
            res += " " + "H1H2";//  Контрольная сумма полезных данных кадра
            res += " " + "E6 E6 00";//  Содержимое A-XDR-описания APDU
            res += " " + BasicClass.getNormalRequest;//  Класс операции над объектом. Запрос
            string sIndexIIK = convertIndexIIK(identIIK);//  Индекс ИИК
            res += " " + sIndexIIK;//  Индекс ИИК
            string OBIScod = BasicClass.convertToOBIScod(OBIS, typeCod);
            res += " " + OBIScod;//  OBIS-код
            res += " " + BasicClass.uanByteToString((byte)attribut);//  Атрибут объекта и тег поля выбора доступа
            res += selectiveStruct;// Структура для выборочного доступа
            //  Высчитываем длину полей которые углядят после поля "L5"
            string lastLength = BasicClass.uanByteToString((byte)((res.Replace(" ", "").Length / 2) + 2));
            res = res.Replace("LF", lastLength);
            //  высчитываем полезные данные
            string tempCrc = res.Replace(" ", ""); int indexH = tempCrc.IndexOf('H');
            List<byte> lb1 = BasicClass.str_To_Byte(tempCrc.Substring(0, indexH));
            //  Конвертируем полезные данные кадра в массив
            var resf = BasicClass.pppfcs16(BasicClass.convertListbyteToMassiv(lb1), 0, lb1.Count);
            //  Вычисляем контрольную сумму полезных данных кадра
            byte[] mas = BasicClass.calulateCrc(resf);
            //  Вставляем контрольную сумму полезных данных кадра
            res = res.Replace("H1", BasicClass.uanByteToString(mas[0]));
            res = res.Replace("H2", BasicClass.uanByteToString(mas[1]));
            res = res.Replace(" ", "");
            lb1.Clear();
            List<byte> lb2 = BasicClass.str_To_Byte(res);
            resf = null;
            resf = BasicClass.convertListbyteToMassiv(lb2);
            //  Вычисляем контрольную сумму кадра
            mas = BasicClass.calulateCrc(BasicClass.pppfcs16(resf, 0, resf.Length));
            res = "7E " + res + " " + BasicClass.uanByteToString(mas[0]) + " " + BasicClass.uanByteToString(mas[1]) + " 7E";
            return res;
        }

        /// <summary>
        /// Acknowledges a received block. OBIS is appended raw after afterNumberBlockAnswer, and
        /// typeCod is not used in the frame.
        /// </summary>
        public static string confirmationBlock(int adrClient, int adrServer, byte typeFrame, string OBIS, int typeCod)
        {
            string res = string.Empty; string hexString = string.Empty;
            res += "A0";
            string sAdr = convertAdrServer(adrServer);
            res += " " + "LF";//  Длина кадра
            res += " " + sAdr + " " + BasicClass.uanByteToString((byte)adrClient) + " " + BasicClass.uanByteToString(typeFrame);//  Адреса
            res += " " + "H1H2";//  Контрольная сумма полезных данных кадра
            res += " " + "E6 E6 00";//  Содержимое A-XDR-описания APDU
            res += " " + BasicClass.afterNumberBlockAnswer + OBIS;//  OBIS-код
            //  Высчитываем длину полей которые углядят после поля "L5"
            string lastLength = BasicClass.uanByteToString((byte)((res.Replace(" ", "").Length / 2) + 2));
            res = res.Replace("LF", lastLength);
            //  высчитываем полезные данные
            string tempCrc = res.Replace(" ", ""); int indexH = tempCrc.IndexOf('H');
            List<byte> lb1 = BasicClass.str_To_Byte(tempCrc.Substring(0, indexH));
            //  Конвертируем полезные данные кадра в массив
            var resf = BasicClass.pppfcs16(BasicClass.convertListbyteToMassiv(lb1), 0, lb1.Count);
            //  Вычисляем контрольную сумму полезных данных кадра
            byte[] mas = BasicClass.calulateCrc(resf);
            //  Вставляем контрольную сумму полезных данных кадра
            res = res.Replace("H1", BasicClass.uanByteToString(mas[0]));
            res = res.Replace("H2", BasicClass.uanByteToString(mas[1]));
            res = res.Replace(" ", "");
            lb1.Clear();
            List<byte> lb2 = BasicClass.str_To_Byte(res);
            resf = null;
            resf = BasicClass.convertListbyteToMassiv(lb2);
            //  Вычисляем контрольную сумму кадра
            mas = BasicClass.calulateCrc(BasicClass.pppfcs16(resf, 0, resf.Length));
            res = "7E " + res + " " + BasicClass.uanByteToString(mas[0]) + " " + BasicClass.uanByteToString(mas[1]) + " 7E";
            return res;
        }

        /// <summary>
        /// Method request whose parameters are appended after the attribute and a 00 byte. The
        /// index bytes follow convertIndexIIK, so an index of zero adds none.
        /// </summary>
        public static string getNormalActionRequest(int adrClient, int adrServer, byte typeFrame, int identIIK, string OBIS, int attribut, string parametersMetod, int typeCod)
        {
            string res = string.Empty; string hexString = string.Empty;
            res += "A0";
            string sAdr = convertAdrServer(adrServer);
            res += " " + "LF";//  Длина кадра
            res += " " + sAdr + " " + BasicClass.uanByteToString((byte)adrClient) + " " + BasicClass.uanByteToString(typeFrame);//  Адреса
            res += " " + "H1H2";//  Контрольная сумма полезных данных кадра
            res += " " + "E6 E6 00";//  Содержимое A-XDR-описания APDU
            res += " " + BasicClass.getNormalActionRequest;//  Класс операции над объектом. Действие
            string sIndexIIK = convertIndexIIK(identIIK);//  Индекс ИИК
            res += " " + sIndexIIK;//  Индекс ИИК
            string OBIScod = BasicClass.convertToOBIScod(OBIS, typeCod);
            res += " " + OBIScod;// OBIS-код
            res += " " + BasicClass.uanByteToString((byte)attribut) + "00";//  Атрибут объекта и тег поля выбора доступа
            res += parametersMetod;//  Параметр данного метода
            //  Высчитываем длину полей которые углядят после поля "L5"
            string lastLength = BasicClass.uanByteToString((byte)((res.Replace(" ", "").Length / 2) + 2));
            res = res.Replace("LF", lastLength);
            //  высчитываем полезные данные
            string tempCrc = res.Replace(" ", ""); int indexH = tempCrc.IndexOf('H');
            List<byte> lb1 = BasicClass.str_To_Byte(tempCrc.Substring(0, indexH));
            //  Конвертируем полезные данные кадра в массив
            var resf = BasicClass.pppfcs16(BasicClass.convertListbyteToMassiv(lb1), 0, lb1.Count);
            //  Вычисляем контрольную сумму полезных данных кадра
            byte[] mas = BasicClass.calulateCrc(resf);
            //  Вставляем контрольную сумму полезных данных кадра
            res = res.Replace("H1", BasicClass.uanByteToString(mas[0]));
            res = res.Replace("H2", BasicClass.uanByteToString(mas[1]));
            res = res.Replace(" ", "");
            lb1.Clear();
            List<byte> lb2 = BasicClass.str_To_Byte(res);
            resf = null;
            resf = BasicClass.convertListbyteToMassiv(lb2);
            //  Вычисляем контрольную сумму кадра
            mas = BasicClass.calulateCrc(BasicClass.pppfcs16(resf, 0, resf.Length));
            res = "7E " + res + " " + BasicClass.uanByteToString(mas[0]) + " " + BasicClass.uanByteToString(mas[1]) + " 7E";
            return res;
        }

        /// <summary>
        /// Action request with a fixed two-byte index, so zero is still sent as two bytes. The 01
        /// after the attribute means parameters follow.
        /// </summary>
        public static string setlActionNormalRequest(int adrClient, int adrServer, byte typeFrame, int identIIK, string OBIS, int attribut, string parametersMetod, int typeCod)
        {
            string res = string.Empty; string hexString = string.Empty;
            res += "A0";
            string sAdr = convertAdrServer(adrServer);
            res += " " + "LF";//  Длина кадра
            res += " " + sAdr + " " + BasicClass.uanByteToString((byte)adrClient) + " " + BasicClass.uanByteToString(typeFrame);//  Адреса
            res += " " + "H1H2";//  Контрольная сумма полезных данных кадра
            res += " " + "E6 E6 00";//  Содержимое A-XDR-описания APDU
            res += " " + BasicClass.signActionNormalRequest;//  Класс операции над объектом. Действие
            string sIndexIIK = BasicClass.intToHex2byte(identIIK);//  Индекс ИИК
            res += " " + sIndexIIK;//  Индекс ИИК
            string OBIScod = BasicClass.convertToOBIScod(OBIS, typeCod);
            res += " " + OBIScod;// OBIS-код
            res += " " + BasicClass.uanByteToString((byte)attribut) + "01";//  Атрибут объекта и тег поля выбора доступа
            res += parametersMetod;//  Параметр данного метода
            //  Высчитываем длину полей которые углядят после поля "L5"
            string lastLength = BasicClass.uanByteToString((byte)((res.Replace(" ", "").Length / 2) + 2));
            res = res.Replace("LF", lastLength);
            //  высчитываем полезные данные
            string tempCrc = res.Replace(" ", ""); int indexH = tempCrc.IndexOf('H');
            List<byte> lb1 = BasicClass.str_To_Byte(tempCrc.Substring(0, indexH));
            //  Конвертируем полезные данные кадра в массив
            var resf = BasicClass.pppfcs16(BasicClass.convertListbyteToMassiv(lb1), 0, lb1.Count);
            //  Вычисляем контрольную сумму полезных данных кадра
            byte[] mas = BasicClass.calulateCrc(resf);
            //  Вставляем контрольную сумму полезных данных кадра
            res = res.Replace("H1", BasicClass.uanByteToString(mas[0]));
            res = res.Replace("H2", BasicClass.uanByteToString(mas[1]));
            res = res.Replace(" ", "");
            lb1.Clear();
            List<byte> lb2 = BasicClass.str_To_Byte(res);
            resf = null;
            resf = BasicClass.convertListbyteToMassiv(lb2);
            //  Вычисляем контрольную сумму кадра
            mas = BasicClass.calulateCrc(BasicClass.pppfcs16(resf, 0, resf.Length));
            res = "7E " + res + " " + BasicClass.uanByteToString(mas[0]) + " " + BasicClass.uanByteToString(mas[1]) + " 7E";
            return res;
        }

        /// <summary>
        /// Attribute write. The value in parametersMetod follows the 00 after the attribute and
        /// must be hex text.
        /// </summary>
        public static string setNormalParameters(int adrClient, int adrServer, byte typeFrame, int identIIK, string OBIS, int attribut, string parametersMetod, int typeCod)
        {
            string res = string.Empty; string hexString = string.Empty;
            res += "A0";
            string sAdr = convertAdrServer(adrServer);
            res += " " + "LF";//  Длина кадра
            res += " " + sAdr + " " + BasicClass.uanByteToString((byte)adrClient) + " " + BasicClass.uanByteToString(typeFrame);//  Адреса
            res += " " + "H1H2";//  Контрольная сумма полезных данных кадра
            res += " " + "E6 E6 00";//  Содержимое A-XDR-описания APDU
            res += " " + BasicClass.setNormalActionRequest;//  Класс операции над объектом. Действие
            string sIndexIIK = BasicClass.intToHex2byte(identIIK);//  Индекс ИИК
            res += " " + sIndexIIK;//  Индекс ИИК
            string OBIScod = BasicClass.convertToOBIScod(OBIS, typeCod);
            res += " " + OBIScod;// OBIS-код
            res += " " + BasicClass.uanByteToString((byte)attribut) + "00";//  Атрибут объекта и тег поля выбора доступа
            res += parametersMetod;//  Параметр данного метода

            //  Высчитываем длину полей которые углядят после поля "L5"
            string lastLength = BasicClass.uanByteToString((byte)((res.Replace(" ", "").Length / 2) + 2));
            res = res.Replace("LF", lastLength);
            //  высчитываем полезные данные
            string tempCrc = res.Replace(" ", ""); int indexH = tempCrc.IndexOf('H');
            List<byte> lb1 = BasicClass.str_To_Byte(tempCrc.Substring(0, indexH));
            //  Конвертируем полезные данные кадра в массив
            var resf = BasicClass.pppfcs16(BasicClass.convertListbyteToMassiv(lb1), 0, lb1.Count);
            //  Вычисляем контрольную сумму полезных данных кадра
            byte[] mas = BasicClass.calulateCrc(resf);
            //  Вставляем контрольную сумму полезных данных кадра
            res = res.Replace("H1", BasicClass.uanByteToString(mas[0]));
            res = res.Replace("H2", BasicClass.uanByteToString(mas[1]));
            res = res.Replace(" ", "");
            lb1.Clear();
            List<byte> lb2 = BasicClass.str_To_Byte(res);
            resf = null;
            resf = BasicClass.convertListbyteToMassiv(lb2);
            //  Вычисляем контрольную сумму кадра
            mas = BasicClass.calulateCrc(BasicClass.pppfcs16(resf, 0, resf.Length));
            res = "7E " + res + " " + BasicClass.uanByteToString(mas[0]) + " " + BasicClass.uanByteToString(mas[1]) + " 7E";
            return res;
        }

        /// <summary>
        /// Method call with a two-byte index and parameters after the 01 flag.
        /// </summary>
        public static string setNormalMetodParameters(int adrClient, int adrServer, byte typeFrame, int identIIK, string OBIS, int attribut, string parametersMetod, int typeCod)
        {
            string res = string.Empty; string hexString = string.Empty;
            res += "A0";
            string sAdr = convertAdrServer(adrServer);
            res += " " + "LF";//  Длина кадра
            res += " " + sAdr + " " + BasicClass.uanByteToString((byte)adrClient) + " " + BasicClass.uanByteToString(typeFrame);//  Адреса
            res += " " + "H1H2";//  Контрольная сумма полезных данных кадра
            res += " " + "E6 E6 00";//  Содержимое A-XDR-описания APDU
            res += " " + BasicClass.signMetodWritteParameters;//  Класс операции над объектом. Действие
            string sIndexIIK = BasicClass.intToHex2byte(identIIK);//  Индекс ИИК
            res += " " + sIndexIIK;//  Индекс ИИК
            string OBIScod = BasicClass.convertToOBIScod(OBIS, typeCod);
            res += " " + OBIScod;// OBIS-код
            res += " " + BasicClass.uanByteToString((byte)attribut) + "01";//  Атрибут объекта и тег поля выбора доступа
            res += parametersMetod;//  Параметр данного метода
            //  Высчитываем длину полей которые углядят после поля "L5"
            string lastLength = BasicClass.uanByteToString((byte)((res.Replace(" ", "").Length / 2) + 2));
            res = res.Replace("LF", lastLength);
            //  высчитываем полезные данные
            string tempCrc = res.Replace(" ", ""); int indexH = tempCrc.IndexOf('H');
            List<byte> lb1 = BasicClass.str_To_Byte(tempCrc.Substring(0, indexH));
            //  Конвертируем полезные данные кадра в массив
            var resf = BasicClass.pppfcs16(BasicClass.convertListbyteToMassiv(lb1), 0, lb1.Count);
            //  Вычисляем контрольную сумму полезных данных кадра
            byte[] mas = BasicClass.calulateCrc(resf);
            //  Вставляем контрольную сумму полезных данных кадра
            res = res.Replace("H1", BasicClass.uanByteToString(mas[0]));
            res = res.Replace("H2", BasicClass.uanByteToString(mas[1]));
            res = res.Replace(" ", "");
            lb1.Clear();
            List<byte> lb2 = BasicClass.str_To_Byte(res);
            resf = null;
            resf = BasicClass.convertListbyteToMassiv(lb2);
            //  Вычисляем контрольную сумму кадра
            mas = BasicClass.calulateCrc(BasicClass.pppfcs16(resf, 0, resf.Length));
            res = "7E " + res + " " + BasicClass.uanByteToString(mas[0]) + " " + BasicClass.uanByteToString(mas[1]) + " 7E";
            return res;
        }

        /// <summary>
        /// Encodes a date and time as a 12-byte octet string: tag 09, length 0C, then year (2
        /// bytes), month, day, weekday, hour, minute, second, and the fixed bytes 00 80 00 00.
        /// </summary>
        public static string convertDateTimeMeter(DateTime dt)
        {
            string resDT = string.Empty;

            resDT += "090C";
            int qolVo = dt.Year;
            int qolVo1 = dt.Month;
            int qolVo2 = dt.Day;
            resDT += BasicClass.IntToHexLength(qolVo, 4);
            resDT += BasicClass.IntToHexLength(qolVo1, 2);
            resDT += BasicClass.IntToHexLength(qolVo2, 2);
            // DLMS counts Monday 1 to Sunday 7; DayOfWeek counts Sunday as 0.
            resDT += BasicClass.IntToHexLength(dt.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)dt.DayOfWeek, 2);
            resDT += BasicClass.IntToHexLength(dt.Hour, 2);
            resDT += BasicClass.IntToHexLength(dt.Minute, 2);
            resDT += BasicClass.IntToHexLength(dt.Second, 2);
            resDT += @"00800000";
            return resDT;
        }
        #endregion

        /// <summary>
        /// Builds block acknowledgements. The whole sCommand is passed as the OBIS text, and
        /// lastInfPacket is used as the control byte.
        /// </summary>
        public static List<Command> createCommandForConfirmationBlock(List<stCommand> fCommand, int clientAdress, int serverAdress, byte lastInfPacket)
        {
            List<Command> listKom = new List<Command>();
            byte lastTypeFrame = BasicClass.lastByteTypeFrame;
            int countPack = 1;
            foreach (stCommand ds in fCommand)
            {
                var masSCommand = ds.sCommand;           
                string cmd = string.Empty;
                Command tempCommand = null;
                //  Класс операции над объектом. Запрос
                if (ds.typeCommand == 1)
                {
                    // countPack is always 1 and is passed as typeCod.
                    tempCommand = Command.createCommand(confirmationBlock(clientAdress, serverAdress, lastInfPacket, masSCommand, countPack), ds.sCommand, 1);
                }
                if (tempCommand != null)
                { listKom.Add(tempCommand); }
            }
            return listKom;
        }
    }
}
