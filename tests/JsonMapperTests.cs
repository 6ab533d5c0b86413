using System;
using System.Collections.Generic;
using WelroRa.URIResource;
using Xunit;

namespace Tests
{
    public class JsonMapperTests
    {
        public class Item
        {
            public int Number { get; set; }
            public long Big { get; set; }
            public double Ratio { get; set; }
            public bool Flag { get; set; }
            public string Name { get; set; }
            public byte[] Data { get; set; }
            public Guid Id { get; set; }
            public DateTime When { get; set; }
        }

        public class Point
        {
            public int X;
            public string Label;
        }

        public struct Spot
        {
            public int X;
            public string Label;
        }

        [Fact]
        public void ToObject_ReadsNestedJson()
        {
            JsonData data = JsonMapper.ToObject(" { \"a\" : { \"list\": [1, -2.5e3, \"x\\u4e2D\\n\\\"\\/\", true, null, 12345678901, []] },\r\n\t\"b\": {} } ");
            JsonData list = data["a"]["list"];

            Assert.Equal(2, data.Count);
            Assert.True(list.IsArray);
            Assert.Equal(7, list.Count);
            Assert.Equal("1", list[0].ToString());
            // Compared through Convert so the test holds in any culture.
            Assert.Equal(-2500.0, Convert.ToDouble(list[1].ToString()));
            Assert.Equal("x中\n\"/", list[2].ToString());
            Assert.True(Convert.ToBoolean(list[3].ToString()));
            // JSON null is read as a null element.
            Assert.Null(list[4]);
            Assert.Equal("12345678901", list[5].ToString());
            Assert.Equal("[]", list[6].ToJson());
            Assert.Equal("{}", data["b"].ToJson());
            Assert.Throws<KeyNotFoundException>(() => data["missing"]);
        }

        [Fact]
        public void ToJson_IsReadBackToTheSameValues()
        {
            JsonData data = new JsonData(JsonType.Object);
            data["text"] = new JsonData("quote \" backslash \\ tab \t newline \n bell \u0007 中");
            data["list"] = new JsonData(JsonType.Array);
            data["list"].Add(new JsonData(3));
            data["list"].Add(new JsonData(2.0));
            data["list"].Add(new JsonData(false));
            data["list"].Add(null);
            // long.MaxValue cannot be held exactly by a double, so it must survive without passing
            // through one.
            data["long"] = new JsonData(long.MaxValue);

            string json = data.ToJson();
            JsonData back = JsonMapper.ToObject(json);

            Assert.Equal(data["text"].ToString(), back["text"].ToString());
            Assert.Equal("[3,2.0,false,null]", back["list"].ToJson());
            Assert.Equal(long.MaxValue.ToString(), back["long"].ToString());
            // Writing the value that was read back must give the same text again, member order
            // included.
            Assert.Equal(json, back.ToJson());
        }

        [Fact]
        public void ToObject_ConvertsObjectsListsAndDictionaries()
        {
            Item item = new Item { Number = 1, Flag = true, Data = new byte[] { 1, 2 } };
            // Name is null and does not appear. Ratio 0 is written "0.0", bytes {1,2} become
            // "AQI=", and a default Guid and DateTime are written as text.
            Assert.Equal("{\"Number\":1,\"Big\":0,\"Ratio\":0.0,\"Flag\":true,\"Data\":\"AQI=\",\"Id\":\"00000000-0000-0000-0000-000000000000\",\"When\":\"0001-01-01T00:00:00.0000000\"}",
                JsonMapper.ConvertToJsonData(item).ToJson());

            Assert.Equal("{\"X\":2,\"Label\":\"p\"}", JsonMapper.ToObject(new Point { X = 2, Label = "p" }).ToJson());

            List<Point> points = new List<Point> { new Point { X = 1 }, new Point { X = 2 } };
            // The callback runs on each converted element. Label is null, so it is left out.
            JsonData list = JsonMapper.ToObject(points, d => d["Seen"] = new JsonData(true));
            Assert.Equal("[{\"X\":1,\"Seen\":true},{\"X\":2,\"Seen\":true}]", list.ToJson());

            Dictionary<string, string> dictionary = new Dictionary<string, string> { { "k", "v" } };
            // A dictionary becomes an array of Key/Value objects, not a JSON object.
            Assert.Equal("[{\"Key\":\"k\",\"Value\":\"v\"}]", JsonMapper.ToObject(dictionary).ToJson());
        }

        [Fact]
        public void ConvertToJsonDataUsingFunction_StartsFromAllPropertiesOrFromNone()
        {
            List<Point> points = new List<Point> { new Point { X = 1, Label = "a" } };
            JsonMapperFunction<Point> func = (p, d) => d["Double"] = new JsonData(p.X * 2);

            // true starts from every field and then adds Double = 2 × X. false starts from an
            // empty object.
            Assert.Equal("[{\"X\":1,\"Label\":\"a\",\"Double\":2}]", JsonMapper.ConvertToJsonDataUsingFunction(points, true, func).ToJson());
            Assert.Equal("[{\"Double\":2}]", JsonMapper.ConvertToJsonDataUsingFunction(points, false, func).ToJson());
        }

        [Fact]
        public void ParseFromJsonData_FillsClassesListsAndDictionaries()
        {
            // 0.1, 1L << 40 and 250 ms check exact round trips of double, long and the "o" date
            // format.
            Item item = new Item
            {
                Number = -7, Big = 1L << 40, Ratio = 0.1, Flag = true, Name = "名 \"x\"",
                Data = new byte[] { 0, 255, 1 }, Id = Guid.NewGuid(), When = new DateTime(2026, 12, 13, 20, 50, 1, 250)
            };
            string json = JsonMapper.ConvertToJsonData(new List<Item> { item }).ToJson();

            Item back = Assert.Single(JsonMapper.ParseFromJsonData<List<Item>>(json));
            Assert.Equal(item.Number, back.Number);
            Assert.Equal(item.Big, back.Big);
            Assert.Equal(item.Ratio, back.Ratio);
            Assert.Equal(item.Flag, back.Flag);
            Assert.Equal(item.Name, back.Name);
            Assert.Equal(item.Data, back.Data);
            Assert.Equal(item.Id, back.Id);
            Assert.Equal(item.When, back.When);

            // The string "5" is read into an int, and the unknown member Other is ignored.
            Point point = JsonMapper.ParseFromJsonData<Point>(JsonMapper.ToObject("{\"X\":\"5\",\"Label\":\"l\",\"Other\":1}"));
            Assert.Equal(5, point.X);
            Assert.Equal("l", point.Label);

            // Fields of a struct are filled as well.
            Spot spot = JsonMapper.ParseFromJsonData<Spot>("{\"X\":3,\"Label\":\"s\"}");
            Assert.Equal(3, spot.X);
            Assert.Equal("s", spot.Label);

            Assert.Equal(new List<int> { 1, -2 }, JsonMapper.ParseFromJsonData<List<int>>("[1,-2]"));
            Assert.Equal(new List<string> { "a", "5" }, JsonMapper.ParseFromJsonData<List<string>>("[\"a\",5]"));

            Dictionary<string, string> dictionary = new Dictionary<string, string> { { "k", "v" }, { "k2", "" } };
            // The empty value "" must come back as an empty string, not null.
            Assert.Equal(dictionary, JsonMapper.ParseFromJsonData<Dictionary<string, string>>(JsonMapper.ToObject(dictionary)));
        }

        [Theory]
        [InlineData("")]
        [InlineData("{\"a\" 1}")]
        [InlineData("[1,]")]
        [InlineData("{\"a\":[1}")]
        [InlineData("[1] 2")]
        [InlineData("'a'")]
        [InlineData("01")]
        [InlineData("tru")]
        [InlineData("\"open")]
        [InlineData("\"a\tb\"")]
        [InlineData("\"\\x\"")]
        [InlineData("\"\\u12g4\"")]
        public void ToObject_ThrowsOnInvalidJson(string json)
        {
            Assert.Throws<FormatException>(() => JsonMapper.ToObject(json));
        }
    }
}
