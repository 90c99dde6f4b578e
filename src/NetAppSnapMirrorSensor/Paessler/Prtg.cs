/*
 * Builds the sensor's XML output. Each Result renders one result element with its channel, value
 * and display settings. Prtg wraps these results with an optional error flag and a text message,
 * then writes the whole document on a single line to the given writer or to standard output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Paessler.Xml
{
    public enum UnitType { Custom, TimeSeconds, TimeHours, BytesDisk }

    public enum ModeType { Absolute, Difference }

    public enum DecimalModeType { Auto, Always }

    public class Result
    {
        private readonly string _channel;
        private readonly object _value;

        public Result(string channel, object value)
        {
            _channel = channel;
            _value = value;
        }

        public UnitType Unit { get; set; }
        public ModeType Mode { get; set; }
        public DecimalModeType DecimalMode { get; set; }
        public string ValueLookup { get; set; }

        internal XElement ToXml()
        {
            // XElement skips null content, so the float and ValueLookup elements appear only when
            // they apply. The float flag depends on the boxed type, so a double value gets no
            // flag. Unit and Mode are written as their enum names, such as TimeSeconds, and
            // DecimalMode Always is written as "All".
            return new XElement("result",
                new XElement("channel", _channel),
                new XElement("value", _value),
                _value is float ? new XElement("float", 1) : null,
                new XElement("unit", Unit),
                new XElement("mode", Mode),
                new XElement("DecimalMode", DecimalMode == DecimalModeType.Always ? "All" : "Auto"),
                ValueLookup == null ? null : new XElement("ValueLookup", ValueLookup));
        }
    }

    public class Prtg
    {
        private readonly string _text;
        private readonly bool _error;

        public Prtg(string text, bool error = false)
        {
            _text = text;
            _error = error;
        }

        public List<Result> Results { get; } = new List<Result>();

        public void Print(TextWriter writer)
        {
            // The error element, when present, comes before the results, and the text element
            // always comes last.
            var prtg = new XElement("prtg",
                _error ? new XElement("error", 1) : null,
                Results.Select(result => result.ToXml()),
                new XElement("text", _text));
            (writer ?? Console.Out).WriteLine(prtg.ToString(SaveOptions.DisableFormatting));
        }
    }
}
