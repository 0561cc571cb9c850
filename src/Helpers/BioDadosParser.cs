/*
 * Turns hex-encoded packets from a body-composition scale into a BioDados record, then adds
 * patient data and derived body metrics. Parse sends each packet, by its two-character prefix, to
 * a parser that writes into one shared BioDados, so a later packet of the same kind overwrites
 * what an earlier one set. After all packets are read, the stored state bytes decide the
 * heart-rate result and the patient's identity, height, sex and birth date are copied in.
 * CalculateAllBodyMetrics then derives BMI, fat, water, muscle, segment values and scores from
 * weight and height, preferring figures from the two static delegate hooks when they give positive
 * values. Each packet parser catches its own exceptions and only logs them, so a malformed packet
 * can leave its fields partly set without stopping the run.
 */
using BalancaTorreWinUI3.Helpers;
using BalancaTorreWinUI3.Model;
using System;
using System.Collections.Generic;

namespace BalancaTorreWinUI3.Helpers
{
    /// <summary>
    /// Holds no state apart from the two static delegate hooks further down, which every caller
    /// shares.
    /// </summary>
    public static class BioDadosParser
    {

        /// <summary>
        /// Both arguments must be non-null. A null list fails at Count and a null patient fails at
        /// the first field copied; neither is inside a try block, so the exception reaches the
        /// caller. Packets are processed in list order, and this order matters because each parser
        /// writes into the same bioData.
        /// </summary>
        public static BioDados Parse(List<string> hexPackets, Paciente paciente)
        {
            var bioData = new BioDados();

            Console.WriteLine($"Processando {hexPackets.Count} pacotes hexadecimais");

            // Processar cada pacote hexadecimal
            foreach (var hex in hexPackets)
            {
                // A packet shorter than two characters cannot carry a prefix and is skipped
                // without a log line.
                if (string.IsNullOrEmpty(hex) || hex.Length < 2)
                    continue;

                // The prefix is the first byte written as two hex digits, and the switch compares
                // it as an exact string.
                var packetHeader = hex.Substring(0, 2);
                Console.WriteLine($"Processando pacote com prefixo: {packetHeader}, tamanho: {hex.Length}");

                // Each case requires the minimum length its parser reads before indexing. Here
                // continue moves on to the next packet, not just out of the switch. Example: a
                // 10-character packet starting with 01 is dropped because the weight lies at
                // characters 8 to 11.
                switch (packetHeader)
                {
                    // Prefixes 01 and 11 share one layout, with the weight at the same offset.
                    case "01":
                    case "11":
                        if (hex.Length < 12)
                            continue;
                        ParseWeightData(hex, bioData);
                        break;

                    // Eight characters cover the four bytes the impedance parser needs before it
                    // reads the frequency byte at characters 6 and 7.
                    case "02":
                        if (hex.Length < 8)
                            continue;
                        ParseImpedanceData(hex, bioData);
                        break;

                    // State packets need characters 4 to 7 for the low and high state bytes; the
                    // heart-rate byte after them is optional.
                    case "03":
                        if (hex.Length < 8)
                            continue;
                        ParseMeasurementState(hex, bioData);
                        break;

                    case "05":
                        if (hex.Length < 4)
                            continue;
                        ParseUnitData(hex, bioData);
                        break;
                    // An unknown prefix is only logged and changes nothing in bioData.
                    default:
                        Console.WriteLine($"Prefixo desconhecido: {packetHeader}");
                        break;
                }
            }

            // Extrair dados adicionais do pacote de estado (como frequência cardíaca)
            ExtractHeartRateFromStatePacket(bioData);

            // By this point the heart rate has been checked against the last state packet. The
            // logged impedance is still in the encoded units that GetImpedance returns.
            Console.WriteLine($"Dados processados: peso={bioData.weightKg}, impedância={bioData.impedance}");


            //Enriquecer achados
            bioData.appUser = new BioDadosUser();

            // accountId and usuarioIdGuid both come from IdUsuario, while pacienteIdGuid comes
            // from the patient's own Id.
            bioData.appUser.accountId = paciente.IdUsuario.ToString();
            bioData.appUser.height = paciente.Altura;
            // appUser.height keeps Altura as given, while bioData.height is Altura times 100.
            // CalculateAllBodyMetrics treats Altura the same way, as metres turned into
            // centimetres, so 1.75 becomes 175.
            bioData.height = paciente.Altura*100;
            bioData.appUser.userName = paciente.Nome;
            bioData.appUser.usuarioIdGuid = paciente.IdUsuario.ToString();
            bioData.appUser.pacienteIdGuid = paciente.Id.ToString();
            // Any value other than exactly "F", including null or a lower-case "f", gives 1.
            var sexo = paciente.Sexo == "F" ? 0 : 1;
            // A DateTimeOffset built from a DateTime takes its offset from the value's Kind, and
            // local or unspecified dates use the machine's time zone, so the stored milliseconds
            // since the Unix epoch depend on where this runs.
            bioData.appUser.birthdayTime = new DateTimeOffset(paciente.DataNascimento).ToUnixTimeMilliseconds();
            bioData.sex = sexo;  


            var anoAtual = DateTime.Now.Year;

            int idadeCalculada = anoAtual - paciente.DataNascimento.Year;

            // Age is the year difference, reduced by one while this year's birthday is still
            // ahead. Example: for someone born in June and checked in March thirty years later,
            // the difference is 30, and it becomes 29 because this year's birthday falls after
            // today.
            if (DateTime.Now.Date < paciente.DataNascimento.Date.AddYears(idadeCalculada))
                idadeCalculada--;

            // bio.age is only stored for output; CalculateAllBodyMetrics works out its own age
            // through CalcularIdade.
            bioData.age = idadeCalculada; 


            //Calcular métricas corporais
            CalculateAllBodyMetrics(bioData, paciente);

            return bioData;


        }

        /// <summary>
        /// Reads the weight from characters 8 to 11, which are bytes 4 and 5. Example: the
        /// characters 3C19 become 0x193C = 6460, stored as 64.6 kg. A non-hex character makes the
        /// conversion throw; the error is logged and the earlier weight is kept.
        /// </summary>
        private static void ParseWeightData(string hex, BioDados bio)
        {
            try
            {
                var weightVal = GetWeightKgInt(hex.Substring(8, 4));
                bio.weightKg = weightVal / 100.0; // Assumindo que o peso é em centésimos de kg

                Console.WriteLine($"Peso processado: {bio.weightKg} kg");
            }
            catch (Exception ex)
            {
                Console.WriteLine("Erro ao analisar dados de peso: " + ex.Message);
            }
        }

        /// <summary>
        /// Byte 3 (characters 6 and 7) chooses one of three layouts. A value of 2 means two
        /// frequencies, 1 means one frequency, and any other value means the eight-electrode layout
        /// with a body-part bitmask in byte 2. Values are four-byte little-endian integers starting
        /// at character 8. Both fallbacks after the branches act only when impedance is zero, so a
        /// nonzero value from an earlier impedance packet survives a packet that yields none in
        /// those paths.
        /// </summary>
        private static void ParseImpedanceData(string hex, BioDados bio)
        {
            try
            {
                // Converter hex em array de bytes
                var bytes = HexStringToByteArray(hex);
                // Every byte pair of the whole packet is converted first, so a non-hex character
                // anywhere throws before the layout is read. This length test cannot fail after
                // Parse's eight-character check.
                if (bytes.Length < 4)
                    return;

                // Byte 3: Frequência de medição
                byte measurementFrequency = bytes[3];
                Console.WriteLine($"Byte de frequência de medição: 0x{measurementFrequency:X2}");

                if (measurementFrequency == 2) // Dual frequency
                {
                    // Impedância 4 eletrodos - dual frequency
                    if (hex.Length >= 16)
                    {
                        // Characters 8 to 15 hold the first value and 16 to 23 the 100 kHz value.
                        // Each is read only if the packet is long enough, so a 16-character packet
                        // sets just the main impedance.
                        bio.impedance = GetImpedance(hex.Substring(8, 8));
                        Console.WriteLine($"Impedância 4 eletrodos (50KHz): {bio.impedance}");
                    }

                    if (hex.Length >= 24)
                    {
                        bio.impedance100EnCode = GetImpedance(hex.Substring(16, 8));
                        Console.WriteLine($"Impedância 4 eletrodos (100KHz): {bio.impedance100EnCode}");
                    }
                }
                else if (measurementFrequency == 1) // Single frequency
                {
                    // Impedância 4 eletrodos - single frequency
                    if (hex.Length >= 16)
                    {
                        // In the single-frequency layout a packet of 12 to 15 characters skips
                        // this step and is caught by the standard-position fallback below.
                        bio.impedance = GetImpedance(hex.Substring(8, 8));
                        Console.WriteLine($"Impedância 4 eletrodos (50KHz): {bio.impedance}");
                    }
                }
                else // 8 eletrodos (padrão)
                {
                    if (hex.Length < 8)
                        return;

                    // Byte 2: Partes do corpo medidas (bitmask)
                    byte measuredParts = bytes[2];
                    Console.WriteLine($"Byte de partes do corpo: 0x{measuredParts:X2}");

                    // Processar valores de impedância de cada parte do corpo
                    string impedanceData = hex.Substring(8);
                    Console.WriteLine("Dados de impedância: " + impedanceData);

                    // Cada valor de impedância tem 8 caracteres hex (4 bytes)
                    var impedanceLength = 8;

                    // Mão direita (bit 0)
                    if ((measuredParts & 0b00000001) == 0b00000001)
                    {
                        // The slots are fixed: each part reads from its own positions whether or
                        // not the bits of earlier parts are set. The right arm uses slots 0 and 1,
                        // left arm 2 and 3, trunk 4 and 5, right leg 6 and 7 and left leg 8 and 9.
                        // Each slot is eight characters, with the 20 kHz value first, and is read
                        // only if impedanceData reaches its end.
                        if (impedanceData.Length >= impedanceLength)
                        {
                            bio.z20KhzRightArmEnCode = GetImpedance(impedanceData.Substring(0, impedanceLength));
                            Console.WriteLine($"Impedância mão direita 20KHz: {bio.z20KhzRightArmEnCode}");
                        }

                        if (impedanceData.Length >= 2 * impedanceLength)
                        {
                            bio.z100KhzRightArmEnCode = GetImpedance(impedanceData.Substring(1 * impedanceLength, impedanceLength));
                            Console.WriteLine($"Impedância mão direita 100KHz: {bio.z100KhzRightArmEnCode}");
                        }
                    }

                    // Mão esquerda (bit 1)
                    if ((measuredParts & 0b00000010) == 0b00000010)
                    {
                        if (impedanceData.Length >= 3 * impedanceLength)
                        {
                            bio.z20KhzLeftArmEnCode = GetImpedance(impedanceData.Substring(2 * impedanceLength, impedanceLength));
                            Console.WriteLine($"Impedância mão esquerda 20KHz: {bio.z20KhzLeftArmEnCode}");
                        }

                        if (impedanceData.Length >= 4 * impedanceLength)
                        {
                            bio.z100KhzLeftArmEnCode = GetImpedance(impedanceData.Substring(3 * impedanceLength, impedanceLength));
                            Console.WriteLine($"Impedância mão esquerda 100KHz: {bio.z100KhzLeftArmEnCode}");
                        }
                    }

                    // Tronco (bit 2)
                    if ((measuredParts & 0b00000100) == 0b00000100)
                    {
                        if (impedanceData.Length >= 5 * impedanceLength)
                        {
                            bio.z20KhzTrunkEnCode = GetImpedance(impedanceData.Substring(4 * impedanceLength, impedanceLength));
                            Console.WriteLine($"Impedância tronco 20KHz: {bio.z20KhzTrunkEnCode}");
                        }

                        if (impedanceData.Length >= 6 * impedanceLength)
                        {
                            bio.z100KhzTrunkEnCode = GetImpedance(impedanceData.Substring(5 * impedanceLength, impedanceLength));
                            Console.WriteLine($"Impedância tronco 100KHz: {bio.z100KhzTrunkEnCode}");
                        }
                    }

                    // Pé direito (bit 3)
                    if ((measuredParts & 0b00001000) == 0b00001000)
                    {
                        if (impedanceData.Length >= 7 * impedanceLength)
                        {
                            bio.z20KhzRightLegEnCode = GetImpedance(impedanceData.Substring(6 * impedanceLength, impedanceLength));
                            Console.WriteLine($"Impedância pé direito 20KHz: {bio.z20KhzRightLegEnCode}");
                        }

                        if (impedanceData.Length >= 8 * impedanceLength)
                        {
                            bio.z100KhzRightLegEnCode = GetImpedance(impedanceData.Substring(7 * impedanceLength, impedanceLength));
                            Console.WriteLine($"Impedância pé direito 100KHz: {bio.z100KhzRightLegEnCode}");
                        }
                    }

                    // Pé esquerdo (bit 4)
                    if ((measuredParts & 0b00010000) == 0b00010000)
                    {
                        // Reaching the left leg's 100 kHz slot needs 80 characters after position
                        // 8, so 88 in the whole packet.
                        if (impedanceData.Length >= 9 * impedanceLength)
                        {
                            bio.z20KhzLeftLegEnCode = GetImpedance(impedanceData.Substring(8 * impedanceLength, impedanceLength));
                            Console.WriteLine($"Impedância pé esquerdo 20KHz: {bio.z20KhzLeftLegEnCode}");
                        }

                        if (impedanceData.Length >= 10 * impedanceLength)
                        {
                            bio.z100KhzLeftLegEnCode = GetImpedance(impedanceData.Substring(9 * impedanceLength, impedanceLength));
                            Console.WriteLine($"Impedância pé esquerdo 100KHz: {bio.z100KhzLeftLegEnCode}");
                        }
                    }

                    // Definir impedância principal com média dos pés
                    if (bio.impedance == 0)
                    {
                        // This is an integer average of the 20 kHz leg values. With both values
                        // positive it divides by 2; with one positive it divides by 1, and the
                        // zero value adds nothing. Example: 5000 and 5201 give 5100, and the
                        // fraction is dropped.
                        if (bio.z20KhzRightLegEnCode > 0 || bio.z20KhzLeftLegEnCode > 0)
                        {
                            bio.impedance = (bio.z20KhzRightLegEnCode + bio.z20KhzLeftLegEnCode) / (bio.z20KhzRightLegEnCode > 0 && bio.z20KhzLeftLegEnCode > 0 ? 2 : 1);
                            Console.WriteLine($"Impedância principal calculada a partir dos 8 eletrodos: {bio.impedance}");
                        }
                    }
                }

                // Caso padrão: impedância principal extraída da posição padrão
                if (bio.impedance == 0 && hex.Length >= 12)
                {
                    // This is the last resort for every layout. If impedance is still zero and the
                    // packet has at least 12 characters, bytes 2 to 5 are read as the impedance.
                    // This reaches dual or single packets of 12 to 15 characters, eight-electrode
                    // packets with no positive leg value, and any branch whose value read as zero.
                    bio.impedance = GetImpedance(hex.Substring(4, 8));
                    Console.WriteLine($"Impedância extraída da posição padrão: {bio.impedance}");
                }

                // Decodificar os valores de impedância (dividir por 10)
                DecodeImpedanceValues(bio);
            }
            catch (Exception ex)
            {
                // The error is only logged, so fields set before the failure keep their new values
                // and DecodeImpedanceValues is skipped for this packet.
                Console.WriteLine("Erro ao analisar dados de impedância: " + ex.Message);
            }
        }

        /// <summary>
        /// The low byte comes from characters 4 and 5 and the high byte from 6 and 7. Both are
        /// stored on bio so that ExtractHeartRateFromStatePacket can judge the heart rate after all
        /// packets are read. Bit 6 of the low byte marks a heart-rate result, bit 2 a stable
        /// weight, and bit 7 of the high byte a finished measurement. A later state packet replaces
        /// all of these. heartRate is written only when bit 6 is set and characters 8 and 9 exist,
        /// so a set bit without that byte keeps the earlier reading.
        /// </summary>
        private static void ParseMeasurementState(string hex, BioDados bio)
        {
            try
            {
                // Extrair byte baixo e byte alto do estado
                var lowByte = Convert.ToByte(hex.Substring(4, 2), 16);
                var highByte = Convert.ToByte(hex.Substring(6, 2), 16);

                // Salvar os bytes para uso posterior
                bio.statePacketLowByte = lowByte;
                bio.statePacketHighByte = highByte;
                if (hex.Length >= 10 && (lowByte & 0b01000000) == 0b01000000)
                    bio.heartRate = GetHeartRate(hex.Substring(8, 2));

                // Verificar peso estável e completude da medição
                bio.isStableWeight = (lowByte & 0b00000100) == 0b00000100;
                bio.isMeasurementComplete = (highByte & 0b10000000) == 0b10000000;

                Console.WriteLine($"Estado de medição processado: estável={bio.isStableWeight}, completo={bio.isMeasurementComplete}");

                // Processar o byte baixo (LowByte)
                var ppScaleState = new PPScaleState();

                // Estado da calibração no zero
                if ((lowByte & 0b00000001) == 0b00000001)
                {
                    ppScaleState.CaptureZeroType = PPScaleStateCaptureZeroType.PP_SCALE_STATE_CAPTURE_ZERO_SUCCESS;
                }
                else
                {
                    ppScaleState.CaptureZeroType = PPScaleStateCaptureZeroType.PP_SCALE_STATE_CAPTURE_ZERO_ING;
                }

                // Estado do peso
                if ((lowByte & 0b00000100) == 0b00000100)
                {
                    ppScaleState.WeightType = PPScaleStateWeightType.PP_SCALE_STATE_WEIGHT_STABLE;
                }
                else if ((lowByte & 0b00001000) == 0b00001000)
                {
                    ppScaleState.WeightType = PPScaleStateWeightType.PP_SCALE_STATE_WEIGHT_LOCKED;
                }
                else
                {
                    ppScaleState.WeightType = PPScaleStateWeightType.PP_SCALE_STATE_WEIGHT_UNSTABLE;
                }

                // Estado da medição de impedância
                if ((lowByte & 0b00010000) == 0b00010000)
                {
                    ppScaleState.ImpedanceType = PPScaleStateImpedanceType.PP_SCALE_STATE_IMPEDANCE_SUCCESS;
                }
                else if ((lowByte & 0b00100000) == 0b00100000)
                {
                    ppScaleState.ImpedanceType = PPScaleStateImpedanceType.PP_SCALE_STATE_IMPEDANCE_FAIL;
                }
                else
                {
                    ppScaleState.ImpedanceType = PPScaleStateImpedanceType.PP_SCALE_STATE_IMPEDANCE_TESTING;
                }

                // Estado da medição de frequência cardíaca
                if ((lowByte & 0b01000000) == 0b01000000)
                {
                    ppScaleState.HeartRateType = PPScaleStateHeartRateType.PP_SCALE_STATE_HEART_RATE_SUCCESS;
                }
                else if ((lowByte & 0b10000000) == 0b10000000)
                {
                    ppScaleState.HeartRateType = PPScaleStateHeartRateType.PP_SCALE_STATE_HEART_RATE_FAIL;
                }
                else
                {
                    ppScaleState.HeartRateType = PPScaleStateHeartRateType.PP_SCALE_STATE_HEART_RATE_TESTING;
                }

                // Processar o byte alto (HighByte)
                // Estado da medição do peso
                if ((highByte & 0b00000001) == 0b00000001)
                {
                    ppScaleState.MeasureResultType = PPScaleStateMeasureResultType.PP_SCALE_STATE_MEASURE_RESULT_SUCCESS;
                }
                else if ((highByte & 0b00000010) == 0b00000010)
                {
                    ppScaleState.MeasureResultType = PPScaleStateMeasureResultType.PP_SCALE_STATE_MEASURE_RESULT_FAIL;
                }
                else
                {
                    ppScaleState.MeasureResultType = PPScaleStateMeasureResultType.PP_SCALE_STATE_MEASURE_RESULT_TESTING;
                }

                // Estado do modo de medição
                if ((highByte & 0b00000100) == 0b00000100)
                {
                    ppScaleState.MeasureModeType = PPScaleStateMeasureModeType.PP_SCALE_STATE_MEASURE_MODE_BABY;
                }
                else if ((highByte & 0b00001000) == 0b00001000)
                {
                    ppScaleState.MeasureModeType = PPScaleStateMeasureModeType.PP_SCALE_STATE_MEASURE_MODE_PREGNANT;
                }
                else if ((highByte & 0b00010000) == 0b00010000)
                {
                    ppScaleState.MeasureModeType = PPScaleStateMeasureModeType.PP_SCALE_STATE_MEASURE_MODE_ATHLETE;
                }
                else
                {
                    ppScaleState.MeasureModeType = PPScaleStateMeasureModeType.PP_SCALE_STATE_MEASURE_MODE_NORMAL;
                }

                // Estado da potência
                if ((highByte & 0b00100000) == 0b00100000)
                {
                    ppScaleState.PowerType = PPScaleStatePowerType.PP_SCALE_STATE_POWER_LOW;
                }
                else
                {
                    ppScaleState.PowerType = PPScaleStatePowerType.PP_SCALE_STATE_POWER_NORMAL;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Erro ao analisar estado de medição: " + ex.Message);
            }
        }

        /// <summary>
        /// The byte at characters 4 and 5 is cast straight to PPUnitType. A C# enum cast does not
        /// check that the number is a defined member, so an unknown code is stored as a bare
        /// number.
        /// </summary>
        private static void ParseUnitData(string hex, BioDados bio)
        {
            try
            {
                int unitValue = Convert.ToInt32(hex.Substring(4, 2), 16);
                bio.unit = (PPUnitType)unitValue;

                Console.WriteLine($"Unidade processada: {bio.unit}");
            }
            catch (Exception ex)
            {
                Console.WriteLine("Erro ao analisar dados de unidade: " + ex.Message);
            }
        }

        // Métodos auxiliares para processamento

        private static void ExtractHeartRateFromStatePacket(BioDados bio)
        {
            try
            {
                // When both stored state bytes are zero, heartRate and isHeartRating are left
                // exactly as they are.
                if (bio.statePacketLowByte == 0 && bio.statePacketHighByte == 0)
                    return;

                // Verificar se a medição da frequência cardíaca foi bem-sucedida
                if ((bio.statePacketLowByte & 0b01000000) == 0b01000000)
                {
                    // Validar o valor da frequência cardíaca (normalmente entre 40 e 200bpm)
                    if (bio.heartRate < 40 || bio.heartRate > 200)
                    {
                        // Heart rate is the byte after the two state bytes, so 0x48 gives 72 bpm.
                        // A value outside 40–200 is reported as 0 with isHeartRating false.
                        bio.heartRate = 0;
                        bio.isHeartRating = false;
                        return;
                    }

                    // This is reached only with bit 6 set and 40 ≤ heartRate ≤ 200, both bounds
                    // included.
                    bio.isHeartRating = true;
                    Console.WriteLine($"Frequência cardíaca extraída: {bio.heartRate}");
                }
                else
                {
                    // A clear success bit in the last state packet discards any heart rate read
                    // earlier, even one from a previous state packet.
                    bio.heartRate = 0;
                    bio.isHeartRating = false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Erro ao extrair frequência cardíaca: " + ex.Message);
            }
        }

        /// <summary>
        /// Runs at the end of every impedance packet. Only positive encoded values are converted,
        /// so a DeCode field keeps whatever it held when its EnCode is zero or negative. The main
        /// bio.impedance is not converted here and stays in encoded units.
        /// </summary>
        private static void DecodeImpedanceValues(BioDados bio)
        {
            // Decodificar todos os valores de impedância (dividir por 10 para obter o valor real)
            if (bio.z20KhzRightArmEnCode > 0)
                bio.z20KhzRightArmDeCode = DecodeImpedance(bio.z20KhzRightArmEnCode);

            if (bio.z20KhzLeftArmEnCode > 0)
                bio.z20KhzLeftArmDeCode = DecodeImpedance(bio.z20KhzLeftArmEnCode);

            if (bio.z20KhzTrunkEnCode > 0)
                bio.z20KhzTrunkDeCode = DecodeImpedance(bio.z20KhzTrunkEnCode);

            if (bio.z20KhzRightLegEnCode > 0)
                bio.z20KhzRightLegDeCode = DecodeImpedance(bio.z20KhzRightLegEnCode);

            if (bio.z20KhzLeftLegEnCode > 0)
                bio.z20KhzLeftLegDeCode = DecodeImpedance(bio.z20KhzLeftLegEnCode);

            if (bio.z100KhzRightArmEnCode > 0)
                bio.z100KhzRightArmDeCode = DecodeImpedance(bio.z100KhzRightArmEnCode);

            if (bio.z100KhzLeftArmEnCode > 0)
                bio.z100KhzLeftArmDeCode = DecodeImpedance(bio.z100KhzLeftArmEnCode);

            if (bio.z100KhzTrunkEnCode > 0)
                bio.z100KhzTrunkDeCode = DecodeImpedance(bio.z100KhzTrunkEnCode);

            if (bio.z100KhzRightLegEnCode > 0)
                bio.z100KhzRightLegDeCode = DecodeImpedance(bio.z100KhzRightLegEnCode);

            if (bio.z100KhzLeftLegEnCode > 0)
                bio.z100KhzLeftLegDeCode = DecodeImpedance(bio.z100KhzLeftLegEnCode);

            // Decodificar impedância 100KHz para dual frequency
            if (bio.impedance100EnCode > 0)
                bio.impedance100DeCode = DecodeImpedance(bio.impedance100EnCode);
        }

        /// <summary>
        /// Example: 5000 becomes 500.0 and 5003 becomes 500.3.
        /// </summary>
        private static double DecodeImpedance(int impedanceEnCode)
        {
            // Dividir por 10 e arredondar para 1 casa decimal
            return Math.Round(impedanceEnCode / 10.0, 1);
        }

        /// <summary>
        /// Reads two bytes little-endian, so the second pair of digits becomes the high byte.
        /// Example: E803 reads as 0x03E8 = 1000. Fewer than four characters return 0.
        /// </summary>
        private static int GetWeightKgInt(string hex)
        {
            if (hex.Length < 4)
                return 0;
            var hex2 = hex.Substring(0, 2);
            var hex1 = hex.Substring(2, 2);
            return Convert.ToInt32(hex1 + hex2, 16);
        }

        /// <summary>
        /// Reads four bytes little-endian by reversing the digit pairs before parsing. Example:
        /// 88130000 becomes 00001388 = 5000. Convert.ToInt32 with base 16 reads eight digits as a
        /// 32-bit two's-complement value, so a leading digit of 8 or more yields a negative number.
        /// Fewer than eight characters return 0.
        /// </summary>
        private static int GetImpedance(string hex)
        {
            if (hex.Length < 8)
                return 0;
            var hex4 = hex.Substring(0, 2);
            var hex3 = hex.Substring(2, 2);
            var hex2 = hex.Substring(4, 2);
            var hex1 = hex.Substring(6, 2);
            return Convert.ToInt32(hex1 + hex2 + hex3 + hex4, 16);
        }

        /// <summary>
        /// The byte values 00 and FF mean no reading and map to 0. The FF test is case-sensitive,
        /// so a lower-case ff parses as 255, which the 40 to 200 check later turns into 0.
        /// </summary>
        private static int GetHeartRate(string heartRateHex)
        {
            return (heartRateHex == "00" || heartRateHex == "FF") ? 0 : Convert.ToInt32(heartRateHex, 16);
        }
        // Converter string hex para array de bytes
        private static byte[] HexStringToByteArray(string hex)
        {
            if (string.IsNullOrEmpty(hex))
                return new byte[0];

            int length = hex.Length;
            // length / 2 drops an odd last character: a 9-character string yields 4 bytes, and the
            // guard in the loop stops before the lone digit.
            byte[] bytes = new byte[length / 2];

            for (int i = 0; i < length; i += 2)
            {
                if (i + 1 >= length)
                    break;

                string hexByte = hex.Substring(i, 2);
                // Convert.ToByte with base 16 accepts upper- or lower-case digits and throws
                // FormatException on any other character; the calling parser catches it.
                bytes[i / 2] = Convert.ToByte(hexByte, 16);
            }

            return bytes;
        }




        // ================================================================
        // CÁLCULOS DE COMPOSIÇÃO CORPORAL
        // ================================================================

        // Gordura em kg calculada externamente — injetável para evitar dependência circular
        public static Func<BioDados, Paciente, double?> ObterGorduraKgExterna { get; set; }

        // Valores Lefu — chave -> kg ou %
        public static Func<BioDados, Paciente, Dictionary<string, double>> ObterDadosLefu { get; set; }

        /// <summary>
        /// A missing dictionary, a missing key and a value of zero or below are all treated as
        /// absent. Each returns null so that callers fall back through ??. Example: a ppBoneKg of 0
        /// yields null, and the 4% bone estimate is used.
        /// </summary>
        private static double? Lefu(Dictionary<string, double> d, string chave)
        {
            if (d != null && d.TryGetValue(chave, out var v) && v > 0) return v;
            return null;
        }

        // Trunca em 1 casa sem arredondar
        private static double Trunc1(double v) => Math.Floor(v * 10 + 1e-9) / 10.0;

        /// <summary>
        /// Steps run in a fixed order because later ones read earlier results: fat, lean mass, bone
        /// and mineral, muscle, water, protein, target weights, segment values, their levels, then
        /// the scores. The method returns before setting anything if weight, impedance or height is
        /// not positive. Impedance serves only as this gate and enters no formula here. The hooks
        /// are called once per call, and their values override estimates only where Lefu finds a
        /// positive number.
        /// </summary>
        private static void CalculateAllBodyMetrics(BioDados bio, Paciente paciente)
        {
            if (bio.weightKg <= 0 || bio.impedance <= 0) return;

            double heightCm = Convert.ToDouble(paciente.Altura * 100);
            if (heightCm <= 0) return;

            // Age is recomputed from the birth date through CalcularIdade instead of being taken
            // from bio.age. Sex uses the same "F" test as Parse.
            int age = CalcularIdade(paciente.DataNascimento);
            int sex = (paciente.Sexo == "F") ? 0 : 1; // 0=feminino, 1=masculino

            bool isTenDayControl = false;

            // Trunc1 multiplies by 10, floors and divides back. The 1e-9 nudge keeps a value whose
            // binary form lies just below a tenth from dropping a step. Example for BMI: 70 kg at
            // 1.75 m gives 70 / 3.0625 = 22.857, truncated to 22.8.
            double heightM = heightCm / 100.0;
            double heightM2 = heightM * heightM;

            // ── IMC ──
            bio.bmi = Trunc1(bio.weightKg / heightM2);

            // ── Dados Lefu (kg). Se vierem, têm prioridade; senão, usa estimativa. ──
            Dictionary<string, double> lefu = null;
            double? gorduraLefu = null;
            // The hooks run inside try, so a delegate that throws is only logged and the estimate
            // is used. A dictionary obtained before the throw is kept for the later lookups. Fat
            // comes from ppBodyfatKg first and from ObterGorduraKgExterna only when that key is
            // absent.
            try
            {
                if (ObterDadosLefu != null) lefu = ObterDadosLefu(bio, paciente);
                gorduraLefu = Lefu(lefu, "ppBodyfatKg");
                if (gorduraLefu == null && ObterGorduraKgExterna != null)
                    gorduraLefu = ObterGorduraKgExterna(bio, paciente);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Gordura externa indisponível, usando estimativa: " + ex.Message);
            }

            // External fat is used only if it lies strictly between 0 and the weight. Its
            // percentage is derived from it and not clamped. Example: 14 kg of 70 kg gives 20.0%.
            if (gorduraLefu != null && gorduraLefu > 0 && gorduraLefu < bio.weightKg)
            {
                // Gordura externa: kg e % coerentes, sem limite de faixa
                bio.bodyFatKg = Math.Round(gorduraLefu.Value, 3);
                bio.fat = Math.Round(bio.bodyFatKg / bio.weightKg * 100.0, 1);
            }
            else
            {
                // Fallback: estimativa preditiva por IMC
                bio.fat = Math.Round((1.2 * bio.bmi) + (0.23 * age) - 5.4 - (10.8 * sex) + (sex == 0 ? 4.2 : 0), 1);
                if (isTenDayControl) bio.fat = bio.fat * 0.9;

                // Limitar a faixa de 5% a 50%
                if (bio.fat < 5.0) bio.fat = 5.0;
                if (bio.fat > 50.0) bio.fat = 50.0;

                // Example for the estimate: a man aged 30 with BMI 22.8 gives 27.36 + 6.9 - 5.4 -
                // 10.8 = 18.06, rounded to 18.1%, which is 12.67 kg of fat at 70 kg. A woman with
                // the same figures gets 33.1%, because the male term drops out and 4.2 is added.
                bio.bodyFatKg = Math.Round(bio.weightKg * bio.fat / 100.0, 3);
            }

            // ── Pesos magros ──
            double lbm = Trunc1(bio.weightKg - bio.bodyFatKg);  // Lean Body Mass
            // Lean mass is weight minus fat, truncated: 70 - 12.67 = 57.33 becomes 57.3. It feeds
            // muscle, metabolic rate, cell mass and the fat control values.
            bio.loseFatWeightKg = lbm;

            // ── Bone & Mineral ──
            // Valor Lefu (ppBoneKg) se houver; senão 4% do peso.
            double bone = Lefu(lefu, "ppBoneKg") ?? bio.weightKg * 0.04;
            // Mineral is 1.3 times bone. From 2.8 kg of bone (4% of 70) it is 3.64, stored
            // truncated as 3.6, while the unrounded 3.64 is what the protein residue below uses.
            double mineral = bone * 1.3;

            bio.boneKg = Math.Round(bone, 1);
            bio.mineralKg = Trunc1(mineral);

            // ── Massa muscular ──
            // Valor Lefu (ppMuscleKg) se houver; senão massa magra menos minerais.
            bio.muscleKg = Lefu(lefu, "ppMuscleKg") ?? Math.Round(lbm - bio.mineralKg, 1);
            // Muscle from the dictionary is taken unrounded. The estimate 57.3 - 3.6 = 53.7 kg is
            // 76.7% of 70 kg.
            bio.musclePercentage = Math.Round(bio.muscleKg / bio.weightKg * 100.0, 1);

            // ── Gordura visceral ──
            bio.visceralFat = Math.Round((0.0987 * bio.fat) + (0.762 * bio.bmi) - 11.45);
            // Example: 0.0987 × 18.1 + 0.762 × 22.8 - 11.45 = 7.71, rounded to 8, then held
            // between 1 and 30.
            if (bio.visceralFat < 1) bio.visceralFat = 1;
            if (bio.visceralFat > 30) bio.visceralFat = 30;
            // No clamp applies here, so this follows the fat percentage one-for-one.
            bio.vfPercentage = Math.Round(bio.fat - 3.1, 1);

            // ── Taxa Metabólica Basal (Katch-McArdle) ──
            bio.bmr = (int)(370 + (21.6 * lbm));

            // ── Água corporal ──
            bio.waterPercentage = Math.Round(73.1 - (0.727 * bio.fat), 1);
            // The formula comes first: 73.1 - 0.727 × 18.1 = 59.94, stored as 59.9%, which is 41.9
            // kg of 70. A positive ppWaterKg then replaces both kilograms and percentage, and the
            // protein step below uses whichever percentage results.
            bio.waterKg = Math.Round(bio.weightKg * bio.waterPercentage / 100.0, 1);
            // Valor Lefu (ppWaterKg) se houver; senão fórmula acima.
            double? aguaLefu = Lefu(lefu, "ppWaterKg");
            if (aguaLefu != null)
            {
                bio.waterKg = Math.Round(aguaLefu.Value, 1);
                bio.waterPercentage = Math.Round(bio.waterKg / bio.weightKg * 100.0, 1);
            }
            // Extracellular water is 40.5% of the total and intracellular water is the rest, so
            // 41.9 kg splits into 17.0 and 24.9.
            bio.waterECWKg = Math.Round(bio.waterKg * 0.405, 1);
            bio.waterICWKg = Math.Round(bio.waterKg - bio.waterECWKg, 1);

            // ── Proteína — por resíduo ──
            bio.proteinPercentage = Math.Round(100.0 - bio.fat - bio.waterPercentage - (mineral) / bio.weightKg * 100.0, 1);
            // Protein is what remains of 100% after fat, water and unrounded mineral: 100 - 18.1 -
            // 59.9 - 3.64 / 70 × 100 = 16.8, held between 10 and 20. A positive ppProteinKg
            // replaces it afterwards, and that percentage is not clamped.
            if (bio.proteinPercentage < 10.0) bio.proteinPercentage = 10.0;
            if (bio.proteinPercentage > 20.0) bio.proteinPercentage = 20.0;
            bio.proteinKg = Math.Round(bio.weightKg * bio.proteinPercentage / 100.0, 1);
            // Valor Lefu (ppProteinKg) se houver; senão resíduo.
            double? proteinaLefu = Lefu(lefu, "ppProteinKg");
            if (proteinaLefu != null)
            {
                bio.proteinKg = Math.Round(proteinaLefu.Value, 1);
                bio.proteinPercentage = Math.Round(bio.proteinKg / bio.weightKg * 100.0, 1);
            }

            // ── Peso desejado ──
            // IMC padrão (21 feminino, 22 masculino) × altura², truncado em 1 casa
            double standardWeight = Math.Floor((sex == 0 ? 21.0 : 22.0) * heightM2 * 10) / 10.0;
            // Example for a man 1.75 m tall: 22 × 3.0625 = 67.375, floored to 67.3 kg. Every
            // target and rate below is measured against this value.
            bio.bodyStandardWeightKg = standardWeight;

            double weightR1 = Trunc1(bio.weightKg);
            // A negative value means the current weight is above the standard weight: 67.3 - 70.0
            // = -2.7. The fat control uses a target fat of 23% of the standard weight for women
            // and 15% for men, and the muscle control is the gap between the two.
            bio.controlWeightKg = Math.Round(standardWeight - weightR1, 1);

            double weightControlFat = standardWeight * (sex == 0 ? 0.23 : 0.15);
            bio.fatControlKg = Math.Round(weightControlFat - bio.bodyFatKg, 1);
            bio.bodyMuscleControl = Math.Round(bio.controlWeightKg - bio.fatControlKg, 1);

            // ── Obesidade — valor truncado ──
            bio.obesity = Math.Floor(weightR1 / standardWeight * 100);

            // ── Frações da gordura corporal total ──
            bio.bodyFatSubCutKg = Math.Round(bio.bodyFatKg * 0.885, 1);  // Gordura subcutânea (88.5%)
            // Obesity above is the weight as a floored percentage of the standard weight, so 70 /
            // 67.3 gives 104. Cell mass is 65.7% of lean mass.
            bio.cellMassKg = Math.Round(lbm * 0.657, 1);            // Massa celular

            // ── Frações da massa muscular total ──
            // Valor Lefu ppBodySkeletalKg se houver; senão 57.3% da massa muscular.
            bio.skeletalMuscleKg = Lefu(lefu, "ppBodySkeletalKg")
                                   ?? Math.Round(bio.muscleKg * 0.573, 1);    // Massa muscular esquelética (57.3% default)
            // bonePercentage receives the skeletal muscle share of body weight, truncated: 53.7 ×
            // 0.573 gives 30.8 kg, which is 44.0 of 70.
            bio.bonePercentage = Trunc1(bio.skeletalMuscleKg / bio.weightKg * 100.0);  // truncado 1 casa

            // ── WHR ──
            // Mulher = 0.78 + 0.025 (fat - 26.5); homem fixo em 0.9
            bio.whr = (sex == 0) ? Math.Round(0.78 + 0.025 * (bio.fat - 26.5), 2) : 0.9;

            // ── Gordura segmental (kg) ──
            // Referência sobre a gordura-alvo: braço 0.0752, tronco 0.406, perna 0.188
            CalculateSegmentalFat(bio, standardWeight, weightControlFat);

            // ── Músculo segmental (kg) ──
            // Referência sobre o peso padrão: braço 0.0346, tronco 0.306, perna 0.1055
            CalculateSegmentalMuscle(bio, standardWeight);

            // ── SMI (Appendicular Skeletal Muscle Index) ──
            // Valor Lefu ppSmi se houver; senão estimativa truncada em 1 casa
            bio.smi = Lefu(lefu, "ppSmi") ?? Trunc1(bio.muscleKg * 0.438 / heightM2);

            // ── Níveis segmentais ──
            CalculateSegmentalLevels(bio);

            // ── Níveis de equilíbrio ──
            CalculateBalanceLevels(bio);

            // ── Body Score, Body Type, Body Age, Body Health ──
            CalculateBodyScoreAndType(bio, age, sex);
        }

        /// <summary>
        /// Splits total fat by fixed shares, and the five shares add up to 88.1% of it. Each
        /// segment is then compared with targetFatKg times a reference factor, so a rate of 100
        /// means the segment matches its reference. Left and right get identical values. Example:
        /// 12.67 kg of fat gives 0.735 kg per arm; against 10.095 × 0.0752 = 0.759 kg, the arm rate
        /// is 96.8.
        /// </summary>
        private static void CalculateSegmentalFat(BioDados bio, double standardWeight, double targetFatKg)
        {
            // Calcula proporção da gordura para cada segmento
            double armFatKg = bio.bodyFatKg * 0.058; // 5.8% da gordura total por braço
            double trunkFatKg = bio.bodyFatKg * 0.505; // 50.5% de gordura total no tronco
            double legFatKg = bio.bodyFatKg * 0.13; // 13% de gordura total por perna

            // Aplica unidades de peso e calcula índices percentuais de gordura
            bio.bodyFatKgRightArm = Math.Round(armFatKg, 1);
            bio.bodyFatKgLeftArm = Math.Round(armFatKg, 1);
            bio.bodyFatKgTrunk = Math.Round(trunkFatKg, 1);
            bio.bodyFatKgRightLeg = Math.Round(legFatKg, 1);
            bio.bodyFatKgLeftLeg = Math.Round(legFatKg, 1);

            // Calcula as taxas estimadas de gordura para cada parte do corpo
            bio.bodyFatRateRightArm = Math.Round(armFatKg / (targetFatKg * 0.0752) * 100, 1);
            bio.bodyFatRateLeftArm = Math.Round(armFatKg / (targetFatKg * 0.0752) * 100, 1);
            bio.bodyFatRateTrunk = Math.Round(trunkFatKg / (targetFatKg * 0.406) * 100, 1);
            bio.bodyFatRateRightLeg = Math.Round(legFatKg / (targetFatKg * 0.188) * 100, 1);
            bio.bodyFatRateLeftLeg = Math.Round(legFatKg / (targetFatKg * 0.188) * 100, 1);
        }

        /// <summary>
        /// Uses the same scheme for muscle, with shares adding up to 91.3% of muscleKg, compared
        /// with standardWeight times a reference factor. Example: 53.7 kg gives 2.74 kg per arm
        /// against 67.3 × 0.0346 = 2.33 kg, a rate of 117.6, and 9.02 kg per leg against 7.10 kg, a
        /// rate of 127.1.
        /// </summary>
        private static void CalculateSegmentalMuscle(BioDados bio, double standardWeight)
        {
            // Calcula proporção da massa muscular para cada segmento
            double armMuscleKg = bio.muscleKg * 0.051; // 5.1% da massa muscular por braço
            double trunkMuscleKg = bio.muscleKg * 0.475; // 47.5% de massa muscular no tronco
            double legMuscleKg = bio.muscleKg * 0.168; // 16.8% de massa muscular por perna

            // Aplica unidades de peso e calcula índices percentuais
            bio.muscleKgRightArm = Math.Round(armMuscleKg, 1);
            bio.muscleKgLeftArm = Math.Round(armMuscleKg, 1);
            bio.muscleKgTrunk = Math.Round(trunkMuscleKg, 1);
            bio.muscleKgRightLeg = Math.Round(legMuscleKg, 1);
            bio.muscleKgLeftLeg = Math.Round(legMuscleKg, 1);

            // Calcula as taxas estimadas de músculo para cada parte do corpo
            bio.muscleRateRightArm = Math.Round(armMuscleKg / (standardWeight * 0.0346) * 100, 1);
            bio.muscleRateLeftArm = Math.Round(armMuscleKg / (standardWeight * 0.0346) * 100, 1);
            bio.muscleRateTrunk = Math.Round(trunkMuscleKg / (standardWeight * 0.306) * 100, 1);
            bio.muscleRateRightLeg = Math.Round(legMuscleKg / (standardWeight * 0.1055) * 100, 1);
            bio.muscleRateLeftLeg = Math.Round(legMuscleKg / (standardWeight * 0.1055) * 100, 1);
        }

        /// <summary>
        /// Turns the rates into levels, so it must run after both segmental methods. The example
        /// arm rates of 117.6 and 96.8 give muscle level 2 and fat level 1.
        /// </summary>
        private static void CalculateSegmentalLevels(BioDados bio)
        {
            // Níveis de massa muscular: 0: baixo, 1: normal, 2: alto
            bio.rightArmMuscleLevel = CalculateMuscleLevel(bio.muscleRateRightArm);
            bio.leftArmMuscleLevel = CalculateMuscleLevel(bio.muscleRateLeftArm);
            bio.trunkMuscleLevel = CalculateMuscleLevel(bio.muscleRateTrunk);
            bio.rightLegMuscleLevel = CalculateMuscleLevel(bio.muscleRateRightLeg);
            bio.leftLegMuscleLevel = CalculateMuscleLevel(bio.muscleRateLeftLeg);

            // Níveis de gordura: 0: baixo, 1: normal, 2: alto
            bio.rightArmFatLevel = CalculateFatLevel(bio.bodyFatRateRightArm);
            bio.leftArmFatLevel = CalculateFatLevel(bio.bodyFatRateLeftArm);
            bio.trunkFatLevel = CalculateFatLevel(bio.bodyFatRateTrunk);
            bio.rightLegFatLevel = CalculateFatLevel(bio.bodyFatRateRightLeg);
            bio.leftLegFatLevel = CalculateFatLevel(bio.bodyFatRateLeftLeg);
        }

        /// <summary>
        /// The segmental methods give both sides the same value, so the left-versus-right levels
        /// come out 0. Only the arm-versus-leg comparisons, which average each pair first, can
        /// differ. Example: arm muscle 117.6 against leg muscle 127.1 differs by 9.5 on a mean of
        /// 122.35, about 7.8%, so the level is 0.
        /// </summary>
        private static void CalculateBalanceLevels(BioDados bio)
        {
            // Níveis de equilíbrio muscular: 0: normal, 1: leve défice, 2: défice significativo
            bio.balanceArmsLevel = CalculateBalanceLevel(bio.muscleRateRightArm, bio.muscleRateLeftArm);
            bio.balanceLegsLevel = CalculateBalanceLevel(bio.muscleRateRightLeg, bio.muscleRateLeftLeg);
            bio.balanceArmLegLevel = CalculateBalanceLevel((bio.muscleRateRightArm + bio.muscleRateLeftArm) / 2, (bio.muscleRateRightLeg + bio.muscleRateLeftLeg) / 2);

            // Níveis de equilíbrio de gordura: 0: normal, 1: leve défice, 2: défice significativo
            bio.balanceFatArmsLevel = CalculateBalanceLevel(bio.bodyFatRateRightArm, bio.bodyFatRateLeftArm);
            bio.balanceFatLegsLevel = CalculateBalanceLevel(bio.bodyFatRateRightLeg, bio.bodyFatRateLeftLeg);
            bio.balanceFatArmLegLevel = CalculateBalanceLevel((bio.bodyFatRateRightArm + bio.bodyFatRateLeftArm) / 2, (bio.bodyFatRateRightLeg + bio.bodyFatRateLeftLeg) / 2);
        }

        /// <summary>
        /// Averages four sub-scores, scales the result by 0.86 and clamps it to 0 to 100. The
        /// muscle and water sub-scores grow with their percentages and can pass 100 before
        /// averaging. Example: fat 18.1, muscle 76.7%, water 59.9% and BMI 22.8 give 93.8, 115.05,
        /// 71.88 and 97.6, averaging 94.58. Times 0.86 that is 81.3, so bodyScore is 81 and
        /// bodyHealth is 1.
        /// </summary>
        private static void CalculateBodyScoreAndType(BioDados bio, int age, int sex)
        {
            // Body Score: notation 0-100 based on BMI, fat, muscle, water metrics
            double fatScore = 100 - Math.Abs(bio.fat - 15) * 2;
            double muscleScore = bio.musclePercentage * 1.5;
            double waterScore = bio.waterPercentage * 1.2;
            double bmiScore = 100 - Math.Abs(bio.bmi - 22) * 3;

            double totalScore = (fatScore + muscleScore + waterScore + bmiScore) / 4;
            bio.bodyScore = (int)Math.Round(totalScore * 0.86);

            // Clamp to 0-100
            if (bio.bodyScore < 0) bio.bodyScore = 0;
            if (bio.bodyScore > 100) bio.bodyScore = 100;

            // Body Type: proporção de gordura + nível muscular
            int fatProportion;
            // Body type combines fat and muscle bands as fatProportion × 3 + muscleLevel, giving 0
            // to 8; fat of 35% or more gives 9 whatever the muscle. Example: fat 18.1 (band 1)
            // with muscle 76.7% (band 2) gives 5.
            if (bio.fat < 15) fatProportion = 0;           // Thin
            else if (bio.fat < 25) fatProportion = 1;     // Plan
            else if (bio.fat < 35) fatProportion = 2;     // Fat
            else fatProportion = 3;                       // Excessive

            int muscleLevel;
            if (bio.musclePercentage < 35) muscleLevel = 0;      // Low
            else if (bio.musclePercentage < 45) muscleLevel = 1; // Average
            else muscleLevel = 2;                                // Athletic

            // Body type: tipos 0-8, e 9 para gordura excessiva
            if (fatProportion == 3) // Excessive
                bio.bodyType = 9;
            else
                bio.bodyType = fatProportion * 3 + muscleLevel;

            // Body Age = Age + 0.64 × (BMI - 22) + 0.294 × (bodyFat - 25)
            bio.bodyAge = age + (int)Math.Round(0.64 * (bio.bmi - 22) + 0.294 * (bio.fat - 25));

            // Clamp body age between 18 and 80
            if (bio.bodyAge < 18) bio.bodyAge = 18;
            // Example: age 30, BMI 22.8 and fat 18.1 give 0.512 - 2.029 = -1.52, rounded to -2, so
            // body age is 28 before the 18 to 80 clamp.
            if (bio.bodyAge > 80) bio.bodyAge = 80;

            // Body Health: 0: Excellent, 1: Great, 2: Normal, 3: Poor, 4: Bad
            if (bio.bodyScore >= 90) bio.bodyHealth = 0;
            else if (bio.bodyScore >= 75) bio.bodyHealth = 1;
            else if (bio.bodyScore >= 60) bio.bodyHealth = 2;
            else if (bio.bodyScore >= 40) bio.bodyHealth = 3;
            else bio.bodyHealth = 4;

            // Gordura corporal por faixas (male/female thresholds)
            if (sex == 0) // Female
            {
                // The upper edges are inclusive, so exactly 30.0 is grade 1 and exactly 35.0 is
                // grade 2.
                if (bio.fat < 20) bio.fatGrade = 0;        // Healthy
                else if (bio.fat <= 30) bio.fatGrade = 1;  // Moderate
                else if (bio.fat <= 35) bio.fatGrade = 2;  // High
                else bio.fatGrade = 3;                     // Very High
            }
            else // Male
            {
                // Male bands sit lower; the example fat of 18.1 falls between 10 and 20, grade 1.
                if (bio.fat < 10) bio.fatGrade = 0;        // Healthy
                else if (bio.fat <= 20) bio.fatGrade = 1;  // Moderate
                else if (bio.fat <= 25) bio.fatGrade = 2;  // High
                else bio.fatGrade = 3;                     // Very High
            }
        }

        /// <summary>
        /// Exactly 90 and exactly 110 both count as normal.
        /// </summary>
        private static int CalculateMuscleLevel(double muscleRate)
        {
            // 0: Falta de Músculo (< 90.0)
            // 1: Normal (90 ~ 110)
            // 2: Músculo Forte (> 110.0)
            if (muscleRate < 90.0) return 0;
            else if (muscleRate <= 110.0) return 1;
            else return 2;
        }

        /// <summary>
        /// Exactly 80 and exactly 160 both count as normal.
        /// </summary>
        private static int CalculateFatLevel(double fatRate)
        {
            // 0: Gordura Baixa (< 80.0)
            // 1: Gordura Normal (80 ~ 160)
            // 2: Gordura Alta (> 160.0)
            if (fatRate < 80.0) return 0;
            else if (fatRate <= 160.0) return 1;
            else return 2;
        }

        /// <summary>
        /// Compares the gap with the mean of the two values, so the result does not depend on which
        /// side is larger. A mean of zero or below returns 0 before the division. Example: 100 and
        /// 80 differ by 20 on a mean of 90, about 22%, so the level is 1.
        /// </summary>
        private static int CalculateBalanceLevel(double value1, double value2)
        {
            // 0: Normal (< 15%)
            // 1: Leve défice (15% - 30%)
            // 2: Défice significativo (> 30%)
            double average = (value1 + value2) / 2;
            if (average <= 0) return 0;

            double diffPercent = Math.Abs(value1 - value2) / average;
            if (diffPercent < 0.15) return 0;
            else if (diffPercent < 0.30) return 1;
            else return 2;
        }

        /// <summary>
        /// Uses DateTime.Today: the year difference, minus one when today shifted back that many
        /// years still lies before the birth date. Example: for someone turning 30 later this year,
        /// today minus 30 years is before the birth date, so the result is 29.
        /// </summary>
        public static int CalcularIdade(DateTime dataNascimento)
        {
            // Pega a data atual
            DateTime hoje = DateTime.Today;

            // Calcula a idade
            int idade = hoje.Year - dataNascimento.Year;

            // Se o aniversário ainda não ocorreu este ano, subtrai 1 da idade
            if (dataNascimento.Date > hoje.AddYears(-idade))
                idade--;

            return idade;
        }

        // Partes do corpo para bitmask em 8 eletrodos
        public static readonly string BODY_PART_RIGHT_HAND = "rightHand";
        public static readonly string BODY_PART_LEFT_HAND = "leftHand";
        public static readonly string BODY_PART_TRUNK = "trunk";
        public static readonly string BODY_PART_RIGHT_FOOT = "rightFoot";
        public static readonly string BODY_PART_LEFT_FOOT = "leftFoot";


    }
}
