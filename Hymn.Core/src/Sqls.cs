namespace Hymn
{
    /// <summary>
    /// Statements for the personal database (Personal.dbName); tables and columns as in Data/personal.sql.
    /// Callers fill the {n} slots with string.Format; text values come escaped but unquoted, so the
    /// quotes are here. favorite_image keeps one row per page: image_id for online songs, image_code
    /// (image_id 0) for offline ones; ut = 0 marks a row not yet confirmed by the server.
    /// </summary>
    public static class Sqls
    {
        #region 歌本设置
        public const string FavoriteBooksCreate = "CREATE TABLE IF NOT EXISTS favorite_book(BookId INTEGER PRIMARY KEY, IsFavorite INTEGER, OrderIndex INTEGER, ts INTEGER);";
        public const string UploadFavoriteBookCreate = "CREATE TABLE IF NOT EXISTS upload_book_history(book_id INTEGER PRIMARY KEY);";
        public const string FavoriteBooksSelect = "select BookId, IsFavorite, OrderIndex, ts from favorite_book";
        // Local changes still waiting in the upload history.
        public const string FavoriteBookSelect = "select f.BookId, f.IsFavorite, f.OrderIndex, f.ts from favorite_book f inner join upload_book_history h on h.book_id = f.BookId";
        // A local save has ts 0; a row merged from the server carries the server's timestamp.
        public const string FavoriteBookSave = "insert or replace into favorite_book(BookId, IsFavorite, OrderIndex, ts) values({0}, {1}, {2}, 0)";
        public const string FavoriteBookAddOrUpdate = "insert or replace into favorite_book(BookId, IsFavorite, OrderIndex, ts) values({0}, {1}, {2}, {3})";
        // The server's copy replaced these books, so their pending local changes are dropped.
        public const string FavoriteBookRemove = "delete from upload_book_history where book_id in (select BookId from favorite_book where ts > 0)";
        public const string UploadBookCustomHistoryAdd = "insert or ignore into upload_book_history(book_id) values({0})";
        #endregion

        #region 同步时间戳
        public const string SettingsCreate = "CREATE TABLE IF NOT EXISTS settings(Id INTEGER PRIMARY KEY, Name TEXT UNIQUE, Value TEXT);";
        public const string SettingsGetTimestamp = "select Id, Name, Value from settings where Name in ('Timestamp', 'ImageTimestamp')";
        public const string SettingsSetTimestamp = "insert or replace into settings(Name, Value) values('Timestamp', '{0}')";
        public const string SettingsSetTimestampForImages = "insert or replace into settings(Name, Value) values('ImageTimestamp', '{0}')";
        #endregion

        #region 收藏图片
        public const string FavoriteImageSelect = "select image_id as ImageId, image_code as ImageCode, collection_id as CollectionId, is_deleted as IsDeleted, lt, ut, login_name as LoginName from favorite_image";
        public const string FavoriteImageAddOrUpdate = "insert or replace into favorite_image(image_id, image_code, collection_id, is_deleted, ts, lt, ut) values({0}, '{1}', {2}, {3}, {4}, {4}, {5})";
        public const string FavoriteImageDelete = "delete from favorite_image where image_id = {0}";
        // The caller appends the escaped code and the closing quote.
        public const string FavoriteImageDeleteByCode = "delete from favorite_image where image_code = '";
        public const string FavoriteImageUpdate = "update favorite_image set collection_id = {0}, lt = {1}, ut = {2}, is_deleted = 0 where image_id = {3}";
        public const string FavoriteImageUpdateByCode = "update favorite_image set collection_id = {0}, lt = {1}, ut = {2}, is_deleted = 0 where image_code = '{3}'";
        // Deletions the server has confirmed.
        public const string FavoriteImageRemove = "delete from favorite_image where is_deleted = 1 and ut > 0";
        public const string IsFavorite = "select id as _id from favorite_image where image_code = '{0}' and is_deleted = 0";
        public const string IsFavoriteById = "select id as _id from favorite_image where image_id = {0} and is_deleted = 0";
        // Replaces a soft-deleted row of the same page.
        public const string FavoriteImageAdd = "insert or replace into favorite_image(image_id, image_code, collection_id, is_deleted, ts, lt, ut) values({0}, '', {1}, 0, {2}, {2}, 0)";
        public const string FavoriteImageAddByCode = "insert or replace into favorite_image(image_id, image_code, collection_id, is_deleted, ts, lt, ut) values(0, '{0}', {1}, 0, {2}, {2}, 0)";
        public const string FavoriteImageModify = "update favorite_image set collection_id = {0}, lt = {1}, ut = 0, is_deleted = 0 where image_code = '{2}'";
        public const string FavoriteImageModifyById = "update favorite_image set collection_id = {0}, lt = {1}, ut = 0, is_deleted = 0 where image_id = {2}";
        public const string FavoriteImageMarkDeleted = "update favorite_image set is_deleted = 1, lt = {0}, ut = 0 where image_code = '{1}'";
        public const string FavoriteImageMarkDeletedById = "update favorite_image set is_deleted = 1, lt = {0}, ut = 0 where image_id = {1}";
        #endregion
    }
}
