-- Offline database (OfflineDB.dbName, resource "l"). text/description: id = HymnSong.Id; lrc: id = music id (GId/BId).
CREATE TABLE text(id INTEGER PRIMARY KEY, content TEXT);
CREATE TABLE lrc(id INTEGER PRIMARY KEY, content TEXT);
CREATE TABLE description(id INTEGER PRIMARY KEY, content TEXT);
-- GenerateTime is stored as .NET ticks (sqlite-net opens with storeDateTimeAsTicks)
CREATE TABLE Details(VersionCode INTEGER, GenerateTime DATETIME);
CREATE TABLE Book(Id INTEGER PRIMARY KEY, Number INTEGER, Page INTEGER, Name TEXT, Name1 TEXT, Name2 TEXT, Author TEXT,
  MakeBy TEXT, Description TEXT);

INSERT INTO text VALUES(1001, '奇异恩典 何等甘甜 我罪已得赦免
前我失丧 今被寻回 瞎眼今得看见
如此恩典 使我敬畏 使我心得安慰');
INSERT INTO text VALUES(2002, '主我神 我每逢安静深思
你真伟大 何等伟大');
-- Songs whose text is not kept yet: their rows wait for the text fetched online (OfflineDB.SaveText).
INSERT INTO text VALUES(1002, ''), (1003, ''), (1004, ''), (2001, ''), (2003, '');
INSERT INTO lrc VALUES(501, '[ti:奇异恩典]
[ar:约翰·牛顿]
[00:00.00]奇异恩典
[00:05.20]奇异恩典 何等甘甜
[00:11.80]我罪已得赦免
[00:18.40]前我失丧 今被寻回
[00:25.00]瞎眼今得看见');
INSERT INTO description VALUES(1001, '约翰·牛顿作词，1779年首次发表。');
INSERT INTO Details VALUES(31, 638396640000000000);
INSERT INTO Book VALUES(1001, 1, 1, '奇异恩典', 'Amazing Grace', '奇异恩典(二)', '约翰·牛顿', '编者', '福音诗歌');
INSERT INTO Book VALUES(2002, 2, 2, '你真伟大', 'How Great Thou Art', '', '卡尔·博贝里', '编者', '赞美诗歌');
