-- Stands in for a small OpenCart 3.0 shop's data (loaded after schema.sql into database `opencart` by load.sh).
-- Customer passwords (OpenCart's two hash forms):
--   john.smith@example.com  john-secret-1    salted sha1: sha1(salt . sha1(salt . sha1(password))), salt Xq7Lm2Pz9
--   maria@example.de        maria-secret-2   password_hash() (bcrypt), no salt
--   peter@example.com       peter-secret-4   salted sha1, salt Rt4Vb8Nk3
--   customer 3 (e-mail "not-an-email", turned away) invalid-secret-3, bcrypt
-- Rows the plug-in turns away: customer 3 (invalid e-mail), product 3's image catalog/products/missing-book.png (no such
-- file). Review 3 has an empty text (the plug-in titles it after its author); review 4 is unapproved and order 4 has
-- order_status_id 0 (a "missing" order).
SET NAMES utf8mb4;

INSERT INTO oc_setting (store_id, code, `key`, `value`, serialized) VALUES
(0, 'config', 'config_name', 'Sample Shop', 0),
(0, 'config', 'config_owner', 'Sample Owner', 0),
(0, 'config', 'config_email', 'shop@example.com', 0),
(0, 'config', 'config_url', 'http://127.0.0.1:8080/', 0),
(0, 'config', 'config_ssl', '', 0),
(0, 'config', 'config_language', 'en-gb', 0),
(0, 'config', 'config_admin_language', 'en-gb', 0),
(0, 'config', 'config_currency', 'USD', 0),
(0, 'config', 'config_weight_class_id', '1', 0),
(0, 'config', 'config_length_class_id', '1', 0),
(0, 'config', 'config_tax', '1', 0),
(0, 'config', 'config_tax_default', 'shipping', 0),
(0, 'config', 'config_customer_group_id', '1', 0),
(0, 'config', 'config_order_status_id', '1', 0),
(0, 'config', 'config_processing_status', '["2","3","1"]', 1),
(0, 'config', 'config_complete_status', '["5","3"]', 1),
(0, 'config', 'config_stock_display', '1', 0),
(0, 'config', 'config_checkout_guest', '1', 0),
(0, 'config', 'config_stock_checkout', '0', 0),
(0, 'config', 'config_seo_url', '1', 0),
(0, 'config', 'config_timezone', 'Europe/London', 0);

INSERT INTO oc_store (store_id, name, url, `ssl`) VALUES (1, 'Outlet Store', 'http://127.0.0.1:8080/outlet/', '');

INSERT INTO oc_language (language_id, name, code, locale, image, directory, sort_order, status) VALUES
(1, 'English', 'en-gb', 'en-US,en_US.UTF-8,en_US,en-gb,english', 'gb.png', 'english', 1, 1),
(2, 'Deutsch', 'de-de', 'de-DE,de_DE.UTF-8,de_DE,de-de,german', 'de.png', 'german', 2, 1);

INSERT INTO oc_currency (currency_id, title, code, symbol_left, symbol_right, decimal_place, `value`, status, date_modified) VALUES
(1, 'Pound Sterling', 'GBP', '£', '', '2', 0.78000000, 1, '2024-01-01 00:00:00'),
(2, 'US Dollar', 'USD', '$', '', '2', 1.00000000, 1, '2024-01-01 00:00:00'),
(3, 'Euro', 'EUR', '', '€', '2', 0.92000000, 1, '2024-01-01 00:00:00');

INSERT INTO oc_weight_class (weight_class_id, `value`) VALUES (1, 1.00000000), (2, 1000.00000000), (5, 2.20460000), (6, 35.27400000);
INSERT INTO oc_weight_class_description (weight_class_id, language_id, title, unit) VALUES
(1, 1, 'Kilogram', 'kg'), (2, 1, 'Gram', 'g'), (5, 1, 'Pound ', 'lb'), (6, 1, 'Ounce', 'oz'),
(1, 2, 'Kilogramm', 'kg'), (2, 2, 'Gramm', 'g'), (5, 2, 'Pfund', 'lb'), (6, 2, 'Unze', 'oz');
INSERT INTO oc_length_class (length_class_id, `value`) VALUES (1, 1.00000000), (2, 10.00000000), (3, 0.39370000);
INSERT INTO oc_length_class_description (length_class_id, language_id, title, unit) VALUES
(1, 1, 'Centimeter', 'cm'), (2, 1, 'Millimeter', 'mm'), (3, 1, 'Inch', 'in'),
(1, 2, 'Zentimeter', 'cm'), (2, 2, 'Millimeter', 'mm'), (3, 2, 'Zoll', 'in');

INSERT INTO oc_tax_class (tax_class_id, title, description, date_added, date_modified) VALUES
(9, 'Taxable Goods', 'Taxed goods', '2023-01-01 10:00:00', '2023-01-01 10:00:00'),
(10, 'Downloadable Products', 'Downloadable', '2023-01-01 10:00:00', '2023-01-01 10:00:00');
INSERT INTO oc_tax_rate (tax_rate_id, geo_zone_id, name, rate, type, date_added, date_modified) VALUES
(86, 3, 'VAT (20%)', 20.0000, 'P', '2023-01-01 10:00:00', '2023-01-01 10:00:00'),
(87, 3, 'Eco Tax (2.00)', 2.0000, 'F', '2023-01-01 10:00:00', '2023-01-01 10:00:00');

INSERT INTO oc_stock_status (stock_status_id, language_id, name) VALUES
(5, 1, 'Out Of Stock'), (7, 1, 'In Stock'), (8, 1, 'Pre-Order'),
(5, 2, 'Nicht vorrätig'), (7, 2, 'Auf Lager'), (8, 2, 'Vorbestellung');

INSERT INTO oc_order_status (order_status_id, language_id, name) VALUES
(1, 1, 'Pending'), (2, 1, 'Processing'), (3, 1, 'Shipped'), (5, 1, 'Complete'), (7, 1, 'Canceled'), (11, 1, 'Refunded'),
(1, 2, 'Ausstehend'), (2, 2, 'In Bearbeitung'), (3, 2, 'Versandt'), (5, 2, 'Abgeschlossen'), (7, 2, 'Storniert'), (11, 2, 'Erstattet');

INSERT INTO oc_customer_group (customer_group_id, approval, sort_order) VALUES (1, 0, 1), (2, 1, 2);
INSERT INTO oc_customer_group_description (customer_group_id, language_id, name, description) VALUES
(1, 1, 'Default', 'Retail customers'), (2, 1, 'Wholesale', 'Trade customers'),
(1, 2, 'Standard', 'Endkunden'), (2, 2, 'Großhandel', 'Händler');

INSERT INTO oc_country (country_id, name, iso_code_2, iso_code_3, address_format, postcode_required, status) VALUES
(81, 'Germany', 'DE', 'DEU', '', 1, 1),
(222, 'United Kingdom', 'GB', 'GBR', '', 1, 1),
(223, 'United States', 'US', 'USA', '{firstname} {lastname}\n{address_1}\n{city}, {zone} {postcode}\n{country}', 0, 1),
(14, 'Austria', 'AT', 'AUT', '', 0, 1);
INSERT INTO oc_zone (zone_id, country_id, name, code, status) VALUES
(1256, 81, 'Berlin', 'BER', 1),
(3563, 222, 'Greater London', 'GTL', 1),
(3624, 223, 'California', 'CA', 1),
(3655, 223, 'New York', 'NY', 1),
(190, 14, 'Wien', 'WI', 1);

-- Catalog ------------------------------------------------------------------------------------------------------------

INSERT INTO oc_category (category_id, image, parent_id, `top`, `column`, sort_order, status, date_added, date_modified) VALUES
(1, 'catalog/category/electronics.png', 0, 1, 2, 1, 1, '2023-01-02 09:00:00', '2023-06-01 09:00:00'),
(2, '', 1, 0, 1, 1, 1, '2023-01-02 09:05:00', '2023-06-01 09:00:00'),
(3, '', 2, 0, 1, 1, 1, '2023-01-02 09:10:00', '2023-06-01 09:00:00'),
(4, '', 1, 0, 1, 2, 1, '2023-01-02 09:15:00', '2023-06-01 09:00:00'),
(5, 'catalog/category/books.jpg', 0, 1, 1, 2, 1, '2023-01-02 09:20:00', '2023-06-01 09:00:00'),
(6, '', 5, 0, 1, 1, 1, '2023-01-02 09:25:00', '2023-06-01 09:00:00');
INSERT INTO oc_category_description (category_id, language_id, name, description, meta_title, meta_description, meta_keyword) VALUES
(1, 1, 'Electronics', '&lt;p&gt;Gadgets and devices.&lt;/p&gt;', 'Electronics', 'All electronics', 'electronics'),
(2, 1, 'Computers', '&lt;p&gt;Desktop and portable computers.&lt;/p&gt;', 'Computers', 'Computers', 'computers'),
(3, 1, 'Laptops', '&lt;p&gt;Portable computers.&lt;/p&gt;', 'Laptops', 'Laptops', 'laptops'),
(4, 1, 'Phones', '&lt;p&gt;Smartphones.&lt;/p&gt;', 'Phones', 'Phones', 'phones'),
(5, 1, 'Books', '&lt;p&gt;Printed and digital books.&lt;/p&gt;', 'Books', 'Books', 'books'),
(6, 1, 'Fiction', '&lt;p&gt;Novels.&lt;/p&gt;', 'Fiction', 'Fiction', 'fiction'),
(1, 2, 'Elektronik', '&lt;p&gt;Geräte.&lt;/p&gt;', 'Elektronik', 'Alle Elektronik', 'elektronik'),
(2, 2, 'Computer', '&lt;p&gt;Computer.&lt;/p&gt;', 'Computer', 'Computer', 'computer'),
(3, 2, 'Notebooks', '&lt;p&gt;Tragbare Computer.&lt;/p&gt;', 'Notebooks', 'Notebooks', 'notebooks'),
(4, 2, 'Telefone', '&lt;p&gt;Smartphones.&lt;/p&gt;', 'Telefone', 'Telefone', 'telefone'),
(5, 2, 'Bücher', '&lt;p&gt;Bücher.&lt;/p&gt;', 'Bücher', 'Bücher', 'buecher'),
(6, 2, 'Romane', '&lt;p&gt;Romane.&lt;/p&gt;', 'Romane', 'Romane', 'romane');
INSERT INTO oc_category_path (category_id, path_id, `level`) VALUES
(1, 1, 0), (2, 1, 0), (2, 2, 1), (3, 1, 0), (3, 2, 1), (3, 3, 2), (4, 1, 0), (4, 4, 1), (5, 5, 0), (6, 5, 0), (6, 6, 1);
INSERT INTO oc_category_to_store (category_id, store_id) VALUES (1, 0), (2, 0), (3, 0), (4, 0), (5, 0), (6, 0), (1, 1), (4, 1);

INSERT INTO oc_manufacturer (manufacturer_id, name, image, sort_order) VALUES
(1, 'Acme', 'catalog/brand/acme.png', 1),
(2, 'Globex', 'catalog/brand/globex.jpg', 2),
(3, 'Initech', '', 3);
INSERT INTO oc_manufacturer_to_store (manufacturer_id, store_id) VALUES (1, 0), (2, 0), (3, 0), (1, 1);

INSERT INTO oc_option (option_id, type, sort_order) VALUES (1, 'select', 1), (2, 'radio', 2), (3, 'text', 3), (4, 'checkbox', 4);
INSERT INTO oc_option_description (option_id, language_id, name) VALUES
(1, 1, 'Size'), (2, 1, 'Color'), (3, 1, 'Gift Message'), (4, 1, 'Extras'),
(1, 2, 'Größe'), (2, 2, 'Farbe'), (3, 2, 'Grußtext'), (4, 2, 'Extras');
INSERT INTO oc_option_value (option_value_id, option_id, image, sort_order) VALUES
(1, 1, '', 1), (2, 1, '', 2), (3, 1, '', 3),
(4, 2, 'catalog/option/red.png', 1), (5, 2, 'catalog/option/blue.png', 2),
(6, 4, '', 1), (7, 4, '', 2);
INSERT INTO oc_option_value_description (option_value_id, language_id, option_id, name) VALUES
(1, 1, 1, 'Small'), (2, 1, 1, 'Medium'), (3, 1, 1, 'Large'), (4, 1, 2, 'Red'), (5, 1, 2, 'Blue'), (6, 1, 4, 'Gift Wrap'), (7, 1, 4, 'Insurance'),
(1, 2, 1, 'Klein'), (2, 2, 1, 'Mittel'), (3, 2, 1, 'Groß'), (4, 2, 2, 'Rot'), (5, 2, 2, 'Blau'), (6, 2, 4, 'Geschenkverpackung'), (7, 2, 4, 'Versicherung');

INSERT INTO oc_attribute_group (attribute_group_id, sort_order) VALUES (1, 1), (2, 2);
INSERT INTO oc_attribute_group_description (attribute_group_id, language_id, name) VALUES
(1, 1, 'Technical'), (2, 1, 'Physical'), (1, 2, 'Technik'), (2, 2, 'Eigenschaften');
INSERT INTO oc_attribute (attribute_id, attribute_group_id, sort_order) VALUES (1, 1, 1), (2, 1, 2), (3, 2, 1);
INSERT INTO oc_attribute_description (attribute_id, language_id, name) VALUES
(1, 1, 'Processor'), (2, 1, 'Memory'), (3, 1, 'Material'), (1, 2, 'Prozessor'), (2, 2, 'Arbeitsspeicher'), (3, 2, 'Material');
INSERT INTO oc_filter_group (filter_group_id, sort_order) VALUES (1, 1), (2, 2);
INSERT INTO oc_filter_group_description (filter_group_id, language_id, name) VALUES
(1, 1, 'Price Range'), (2, 1, 'Colour'), (1, 2, 'Preisklasse'), (2, 2, 'Farbe');
INSERT INTO oc_filter (filter_id, filter_group_id, sort_order) VALUES (1, 1, 1), (2, 1, 2), (3, 2, 1), (4, 2, 2);
INSERT INTO oc_filter_description (filter_id, language_id, filter_group_id, name) VALUES
(1, 1, 1, 'Budget'), (2, 1, 1, 'Premium'), (3, 1, 2, 'Black'), (4, 1, 2, 'White'),
(1, 2, 1, 'Günstig'), (2, 2, 1, 'Premium'), (3, 2, 2, 'Schwarz'), (4, 2, 2, 'Weiß');

-- Products: 3 has an image file that does not exist, 5 has OpenCart's no_image placeholder, 6 is disabled and has none.
INSERT INTO oc_product (product_id, model, sku, upc, ean, jan, isbn, mpn, location, quantity, stock_status_id, image, manufacturer_id, shipping, price, points, tax_class_id, date_available, weight, weight_class_id, length, width, height, length_class_id, subtract, minimum, sort_order, status, viewed, date_added, date_modified) VALUES
(1, 'LP-15', 'LP15-SKU', '012345678905', '4006381333931', '', '', 'MPN-LP15', '', 10, 7, 'catalog/products/laptop.png', 1, 1, 1299.0000, 0, 9, '2023-01-01', 2.10000000, 1, 35.00000000, 24.00000000, 2.00000000, 1, 1, 1, 1, 1, 0, '2023-01-05 10:00:00', '2023-06-05 10:00:00'),
(2, 'SPX', '', '', '', '', '', '', '', 25, 7, 'catalog/products/phone.jpg', 2, 1, 699.0000, 0, 9, '2023-01-01', 180.00000000, 2, 150.00000000, 70.00000000, 8.00000000, 2, 1, 1, 2, 1, 0, '2023-01-06 10:00:00', '2023-06-06 10:00:00'),
(3, 'BK-NOV', 'BKNOV', '', '', '', '9780000000002', '', '', 40, 7, 'catalog/products/missing-book.png', 0, 1, 14.9900, 0, 9, '2023-01-01', 400.00000000, 2, 20.00000000, 13.00000000, 3.00000000, 1, 1, 1, 3, 1, 0, '2023-01-07 10:00:00', '2023-06-07 10:00:00'),
(4, 'TS-01', 'TS01', '', '', '', '', '', '', 30, 7, 'catalog/products/tshirt.png', 3, 1, 19.9900, 0, 9, '2023-01-01', 0.50000000, 5, 12.00000000, 10.00000000, 1.00000000, 3, 1, 1, 4, 1, 0, '2023-01-08 10:00:00', '2023-06-08 10:00:00'),
(5, 'EB-01', 'EB01', '', '', '', '', '', '', 999, 7, 'no_image.png', 0, 0, 9.9900, 0, 10, '2023-01-01', 0.00000000, 1, 0.00000000, 0.00000000, 0.00000000, 1, 0, 1, 5, 1, 0, '2023-01-09 10:00:00', '2023-06-09 10:00:00'),
(6, 'OLD-1', 'OLD1', '', '', '', '', '', '', 0, 5, '', 0, 1, 5.0000, 0, 9, '2023-01-01', 1.00000000, 1, 0.00000000, 0.00000000, 0.00000000, 1, 1, 1, 6, 0, 0, '2023-01-10 10:00:00', '2023-06-10 10:00:00');
INSERT INTO oc_product_description (product_id, language_id, name, description, tag, meta_title, meta_description, meta_keyword) VALUES
(1, 1, 'Laptop Pro 15', '&lt;p&gt;A fast &lt;strong&gt;15 inch&lt;/strong&gt; laptop.&lt;/p&gt;', 'laptop, pro', 'Laptop Pro 15', 'Fast laptop', 'laptop'),
(1, 2, 'Laptop Pro 15 DE', '&lt;p&gt;Ein schnelles Notebook.&lt;/p&gt;', 'notebook', 'Laptop Pro 15', 'Schnelles Notebook', 'notebook'),
(2, 1, 'Smartphone X', '&lt;p&gt;A smartphone.&lt;/p&gt;', 'phone, smartphone', 'Smartphone X', 'Smartphone', 'phone'),
(2, 2, 'Smartphone X', '&lt;p&gt;Ein Smartphone.&lt;/p&gt;', 'telefon', 'Smartphone X', 'Smartphone', 'telefon'),
(3, 1, 'Paper Novel', '&lt;p&gt;A novel in print.&lt;/p&gt;', 'book, novel', 'Paper Novel', 'Novel', 'novel'),
(3, 2, 'Roman', '&lt;p&gt;Ein gedruckter Roman.&lt;/p&gt;', 'buch', 'Roman', 'Roman', 'roman'),
(4, 1, 'T-Shirt', '&lt;p&gt;Cotton t-shirt.&lt;/p&gt;', 'shirt', 'T-Shirt', 'T-Shirt', 'shirt'),
(4, 2, 'T-Shirt', '&lt;p&gt;Baumwoll-T-Shirt.&lt;/p&gt;', 'hemd', 'T-Shirt', 'T-Shirt', 'hemd'),
(5, 1, 'E-Book Guide', '&lt;p&gt;A downloadable guide.&lt;/p&gt;', 'ebook', 'E-Book Guide', 'Guide', 'ebook'),
(5, 2, 'E-Book Ratgeber', '&lt;p&gt;Ein Ratgeber zum Herunterladen.&lt;/p&gt;', 'ebook', 'E-Book Ratgeber', 'Ratgeber', 'ebook'),
(6, 1, 'Old Gadget', '&lt;p&gt;No longer sold.&lt;/p&gt;', '', 'Old Gadget', '', ''),
(6, 2, 'Altes Gerät', '&lt;p&gt;Nicht mehr erhältlich.&lt;/p&gt;', '', 'Altes Gerät', '', '');
INSERT INTO oc_product_image (product_image_id, product_id, image, sort_order) VALUES
(1, 1, 'catalog/products/laptop-2.jpg', 1), (2, 1, 'catalog/products/laptop-3.png', 2), (3, 2, 'catalog/products/laptop-2.jpg', 1);
INSERT INTO oc_product_to_category (product_id, category_id) VALUES (1, 2), (1, 3), (2, 4), (3, 6), (4, 1), (5, 5), (6, 1);
INSERT INTO oc_product_to_store (product_id, store_id) VALUES (1, 0), (2, 0), (3, 0), (4, 0), (5, 0), (6, 0), (1, 1), (2, 1);
INSERT INTO oc_product_related (product_id, related_id) VALUES (1, 2), (2, 1), (3, 5);
INSERT INTO oc_product_option (product_option_id, product_id, option_id, `value`, required) VALUES
(1, 1, 2, '', 1), (2, 1, 4, '', 0), (3, 2, 2, '', 1), (4, 2, 3, 'Happy birthday!', 0), (5, 4, 1, '', 1);
INSERT INTO oc_product_option_value (product_option_value_id, product_option_id, product_id, option_id, option_value_id, quantity, subtract, price, price_prefix, points, points_prefix, weight, weight_prefix) VALUES
(1, 1, 1, 2, 4, 5, 1, 0.0000, '+', 0, '+', 0.00000000, '+'),
(2, 1, 1, 2, 5, 5, 1, 50.0000, '+', 0, '+', 0.00000000, '+'),
(3, 2, 1, 4, 6, 100, 0, 5.0000, '+', 0, '+', 0.10000000, '+'),
(4, 2, 1, 4, 7, 100, 0, 25.0000, '+', 0, '+', 0.00000000, '+'),
(5, 3, 2, 2, 4, 10, 1, 0.0000, '+', 0, '+', 0.00000000, '+'),
(6, 3, 2, 2, 5, 15, 1, 10.0000, '+', 0, '+', 0.00000000, '+'),
(7, 5, 4, 1, 1, 10, 1, 1.0000, '-', 0, '+', 0.00000000, '+'),
(8, 5, 4, 1, 2, 10, 1, 0.0000, '+', 0, '+', 0.00000000, '+'),
(9, 5, 4, 1, 3, 10, 1, 2.0000, '+', 0, '+', 0.05000000, '+');
INSERT INTO oc_product_attribute (product_id, attribute_id, language_id, `text`) VALUES
(1, 1, 1, 'Core i7'), (1, 1, 2, 'Core i7'), (1, 2, 1, '16 GB'), (1, 2, 2, '16 GB'),
(2, 2, 1, '8 GB'), (2, 2, 2, '8 GB'), (4, 3, 1, 'Cotton'), (4, 3, 2, 'Baumwolle');
INSERT INTO oc_product_filter (product_id, filter_id) VALUES (1, 2), (1, 3), (2, 2), (4, 1), (4, 4);
INSERT INTO oc_product_special (product_special_id, product_id, customer_group_id, priority, price, date_start, date_end) VALUES
(1, 1, 1, 1, 1199.0000, '2023-01-01', '2030-12-31'),
(2, 2, 2, 1, 649.0000, '2023-01-01', NULL),
(3, 4, 1, 2, 17.9900, NULL, NULL);
INSERT INTO oc_product_discount (product_discount_id, product_id, customer_group_id, quantity, priority, price, date_start, date_end) VALUES
(1, 1, 1, 5, 1, 1249.0000, '2023-01-01', '2030-12-31'),
(2, 2, 1, 10, 1, 650.0000, NULL, NULL),
(3, 4, 2, 20, 1, 15.0000, NULL, NULL);
INSERT INTO oc_product_reward (product_reward_id, product_id, customer_group_id, points) VALUES (1, 1, 1, 100), (2, 2, 1, 50);
INSERT INTO oc_download (download_id, filename, mask, date_added) VALUES (1, 'guide.pdf.5d41402abc4b2a76b9719d911017c592', 'guide.pdf', '2023-01-09 10:00:00');
INSERT INTO oc_download_description (download_id, language_id, name) VALUES (1, 1, 'Guide (PDF)'), (1, 2, 'Ratgeber (PDF)');
INSERT INTO oc_product_to_download (product_id, download_id) VALUES (5, 1), (1, 1);

-- Customers: 1 and 4 keep salted sha1 hashes, 2 a bcrypt hash; 3 has an invalid e-mail.
INSERT INTO oc_customer (customer_id, customer_group_id, store_id, language_id, firstname, lastname, email, telephone, fax, password, salt, cart, wishlist, newsletter, address_id, custom_field, ip, status, safe, token, code, date_added) VALUES
(1, 1, 0, 1, 'John', 'Smith', 'john.smith@example.com', '+44 20 7946 0000', '', '718f7590ca3e6719754182752b0ced13c40e00a1', 'Xq7Lm2Pz9', NULL, NULL, 1, 1, '', '192.0.2.10', 1, 0, '', '', '2023-02-01 12:00:00'),
(2, 2, 0, 2, 'Maria', 'Muster', 'maria@example.de', '+49 30 1234567', '', '$2y$10$NUslRgx/hGYIo2KnKzb91u7gJsQswo6WxYXno8.HH.1g.VCE7nQJG', '', NULL, NULL, 0, 3, '', '192.0.2.11', 1, 0, '', '', '2023-02-02 12:00:00'),
(3, 1, 0, 1, 'Broken', 'Address', 'not-an-email', '', '', '$2y$10$/PJ5.lGN7XkdSVGSB3p8l.Lu8jsKuVc0RxoFfxzV.UgOhwC6Psufy', '', NULL, NULL, 0, 0, '', '192.0.2.12', 1, 0, '', '', '2023-02-03 12:00:00'),
(4, 1, 1, 1, 'Peter', 'Parker', 'peter@example.com', '+1 212 555 0100', '', '18780414f8125053f0ea49320b9f5e146dd3efa5', 'Rt4Vb8Nk3', NULL, NULL, 1, 4, '', '192.0.2.13', 1, 0, '', '', '2023-02-04 12:00:00');
INSERT INTO oc_address (address_id, customer_id, firstname, lastname, company, address_1, address_2, city, postcode, country_id, zone_id, custom_field) VALUES
(1, 1, 'John', 'Smith', 'Smith Ltd', '10 Downing Street', '', 'London', 'SW1A 2AA', 222, 3563, ''),
(2, 1, 'John', 'Smith', '', '350 Fifth Avenue', '', 'New York', '10118', 223, 3655, ''),
(3, 2, 'Maria', 'Muster', '', 'Unter den Linden 1', '', 'Berlin', '10117', 81, 1256, ''),
(4, 4, 'Peter', 'Parker', '', '20 Ingram Street', '', 'New York', '11375', 223, 3655, '');
INSERT INTO oc_customer_wishlist (customer_id, product_id, date_added) VALUES (1, 2, '2023-03-01 10:00:00'), (1, 4, '2023-03-02 10:00:00'), (2, 1, '2023-03-03 10:00:00');
INSERT INTO oc_customer_reward (customer_reward_id, customer_id, order_id, description, points, date_added) VALUES
(1, 1, 1, 'Order ID: #1', 100, '2023-05-12 10:00:00'), (2, 2, 2, 'Order ID: #2', 50, '2023-07-12 10:00:00');

-- Coupons and vouchers ---------------------------------------------------------------------------------------------------

INSERT INTO oc_coupon (coupon_id, name, code, type, discount, logged, shipping, total, date_start, date_end, uses_total, uses_customer, status, date_added) VALUES
(1, 'Ten Off', 'SAVE10', 'F', 10.0000, 1, 0, 100.0000, '2023-01-01', '2030-12-31', 100, '1', 1, '2023-01-01 10:00:00'),
(2, 'Summer 15%', 'SUMMER15', 'P', 15.0000, 0, 1, 0.0000, '2023-06-01', '2030-08-31', 50, '2', 1, '2023-05-01 10:00:00');
INSERT INTO oc_coupon_product (coupon_product_id, coupon_id, product_id) VALUES (1, 1, 1), (2, 1, 2);
INSERT INTO oc_coupon_category (coupon_id, category_id) VALUES (2, 1), (2, 5);
INSERT INTO oc_coupon_history (coupon_history_id, coupon_id, order_id, customer_id, amount, date_added) VALUES
(1, 1, 1, 1, -10.0000, '2023-05-10 14:00:00'), (2, 2, 3, 0, -6.0000, '2024-01-15 11:00:00');

INSERT INTO oc_voucher (voucher_id, order_id, code, from_name, from_email, to_name, to_email, voucher_theme_id, message, amount, status, date_added) VALUES
(1, 0, 'GIFT-ABC', 'John Smith', 'john.smith@example.com', 'Maria Muster', 'maria@example.de', 8, 'Enjoy!', 50.0000, 1, '2023-04-01 10:00:00'),
(2, 0, 'GIFT-XYZ', 'Sample Shop', 'shop@example.com', 'Peter Parker', 'peter@example.com', 8, 'Thanks', 25.0000, 0, '2023-04-02 10:00:00');
INSERT INTO oc_voucher_history (voucher_history_id, voucher_id, order_id, amount, date_added) VALUES (1, 1, 2, -20.0000, '2023-07-10 15:00:00');

-- Orders: 1 complete, 2 shipped (EUR, voucher), 3 guest pending, 4 missing (status 0), 5 cancelled with a deleted product.

INSERT INTO oc_order (order_id, invoice_no, invoice_prefix, store_id, store_name, store_url, customer_id, customer_group_id, firstname, lastname, email, telephone, fax, custom_field,
 payment_firstname, payment_lastname, payment_company, payment_address_1, payment_address_2, payment_city, payment_postcode, payment_country, payment_country_id, payment_zone, payment_zone_id, payment_address_format, payment_custom_field, payment_method, payment_code,
 shipping_firstname, shipping_lastname, shipping_company, shipping_address_1, shipping_address_2, shipping_city, shipping_postcode, shipping_country, shipping_country_id, shipping_zone, shipping_zone_id, shipping_address_format, shipping_custom_field, shipping_method, shipping_code,
 comment, total, order_status_id, language_id, currency_id, currency_code, currency_value, ip, date_added, date_modified) VALUES
(1, 1, 'INV-2023-00', 0, 'Sample Shop', 'http://127.0.0.1:8080/', 1, 1, 'John', 'Smith', 'john.smith@example.com', '+44 20 7946 0000', '', '',
 'John', 'Smith', 'Smith Ltd', '10 Downing Street', '', 'London', 'SW1A 2AA', 'United Kingdom', 222, 'Greater London', 3563, '', '', 'Cash On Delivery', 'cod',
 'John', 'Smith', 'Smith Ltd', '10 Downing Street', '', 'London', 'SW1A 2AA', 'United Kingdom', 222, 'Greater London', 3563, '', '', 'Flat Shipping Rate', 'flat.flat',
 'Please ring twice.', 1328.9800, 5, 1, 2, 'USD', 1.00000000, '192.0.2.10', '2023-05-10 14:00:00', '2023-05-12 09:00:00'),
(2, 2, 'INV-2023-00', 0, 'Sample Shop', 'http://127.0.0.1:8080/', 2, 2, 'Maria', 'Muster', 'maria@example.de', '+49 30 1234567', '', '',
 'Maria', 'Muster', '', 'Unter den Linden 1', '', 'Berlin', '10117', 'Germany', 81, 'Berlin', 1256, '', '', 'Bank Transfer', 'bank_transfer',
 'Maria', 'Muster', '', 'Unter den Linden 1', '', 'Berlin', '10117', 'Germany', 81, 'Berlin', 1256, '', '', 'Flat Shipping Rate', 'flat.flat',
 '', 824.8000, 3, 2, 3, 'EUR', 0.92000000, '192.0.2.11', '2023-07-10 15:00:00', '2023-07-11 08:00:00'),
(3, 0, 'INV-2024-00', 0, 'Sample Shop', 'http://127.0.0.1:8080/', 0, 1, 'Gina', 'Guest', 'guest@example.org', '+1 415 555 0199', '', '',
 'Gina', 'Guest', '', '1 Market Street', '', 'San Francisco', '94105', 'United States', 223, 'California', 3624, '', '', 'Cash On Delivery', 'cod',
 'Gina', 'Guest', '', '1 Market Street', '', 'San Francisco', '94105', 'United States', 223, 'California', 3624, '', '', 'Pickup From Store', 'pickup.pickup',
 '', 48.9700, 1, 1, 2, 'USD', 1.00000000, '198.51.100.7', '2024-01-15 11:00:00', '2024-01-15 11:00:00'),
(4, 0, 'INV-2024-00', 0, 'Sample Shop', 'http://127.0.0.1:8080/', 1, 1, 'John', 'Smith', 'john.smith@example.com', '+44 20 7946 0000', '', '',
 'John', 'Smith', '', '10 Downing Street', '', 'London', 'SW1A 2AA', 'United Kingdom', 222, 'Greater London', 3563, '', '', 'Cash On Delivery', 'cod',
 'John', 'Smith', '', '10 Downing Street', '', 'London', 'SW1A 2AA', 'United Kingdom', 222, 'Greater London', 3563, '', '', 'Flat Shipping Rate', 'flat.flat',
 '', 24.9900, 0, 1, 2, 'USD', 1.00000000, '192.0.2.10', '2024-02-01 09:00:00', '2024-02-01 09:00:00'),
(5, 3, 'INV-2024-00', 1, 'Outlet Store', 'http://127.0.0.1:8080/outlet/', 4, 1, 'Peter', 'Parker', 'peter@example.com', '+1 212 555 0100', '', '',
 'Peter', 'Parker', '', '20 Ingram Street', '', 'New York', '11375', 'United States', 223, 'New York', 3655, '', '', 'Bank Transfer', 'bank_transfer',
 '', '', '', '', '', '', '', '', 0, '', 0, '', '', '', '',
 'Cancelled by customer.', 49.9800, 7, 1, 2, 'USD', 1.00000000, '192.0.2.13', '2024-03-03 16:00:00', '2024-03-04 10:00:00');
INSERT INTO oc_order_product (order_product_id, order_id, product_id, name, model, quantity, price, total, tax, reward) VALUES
(1, 1, 1, 'Laptop Pro 15', 'LP-15', 1, 1299.0000, 1299.0000, 0.0000, 100),
(2, 1, 3, 'Paper Novel', 'BK-NOV', 2, 14.9900, 29.9800, 0.0000, 0),
(3, 2, 2, 'Smartphone X', 'SPX', 1, 699.0000, 699.0000, 139.8000, 50),
(4, 3, 4, 'T-Shirt', 'TS-01', 2, 19.9900, 39.9800, 0.0000, 0),
(5, 3, 5, 'E-Book Guide', 'EB-01', 1, 9.9900, 9.9900, 0.0000, 0),
(6, 4, 4, 'T-Shirt', 'TS-01', 1, 19.9900, 19.9900, 0.0000, 0),
(7, 5, 5, 'E-Book Guide', 'EB-01', 1, 9.9900, 9.9900, 0.0000, 0),
(8, 5, 99, 'Discontinued Widget', 'DW-99', 1, 39.9900, 39.9900, 0.0000, 0);
INSERT INTO oc_order_option (order_option_id, order_id, order_product_id, product_option_id, product_option_value_id, name, `value`, type) VALUES
(1, 1, 1, 1, 1, 'Color', 'Red', 'radio'),
(2, 1, 1, 2, 3, 'Extras', 'Gift Wrap', 'checkbox'),
(3, 2, 3, 3, 6, 'Color', 'Blue', 'radio'),
(4, 2, 3, 4, 0, 'Gift Message', 'Happy birthday!', 'text'),
(5, 3, 4, 5, 8, 'Size', 'Medium', 'select');
INSERT INTO oc_order_total (order_total_id, order_id, code, title, `value`, sort_order) VALUES
(1, 1, 'sub_total', 'Sub-Total', 1328.9800, 1),
(2, 1, 'shipping', 'Flat Shipping Rate', 10.0000, 3),
(3, 1, 'coupon', 'Coupon (SAVE10)', -10.0000, 4),
(4, 1, 'total', 'Total', 1328.9800, 9),
(5, 2, 'sub_total', 'Sub-Total', 699.0000, 1),
(6, 2, 'shipping', 'Flat Shipping Rate', 5.0000, 3),
(7, 2, 'tax', 'VAT (20%)', 140.8000, 5),
(8, 2, 'voucher', 'Gift Certificate (GIFT-ABC)', -20.0000, 8),
(9, 2, 'total', 'Total', 824.8000, 9),
(10, 3, 'sub_total', 'Sub-Total', 49.9700, 1),
(11, 3, 'shipping', 'Flat Shipping Rate', 5.0000, 3),
(12, 3, 'coupon', 'Coupon (SUMMER15)', -6.0000, 4),
(13, 3, 'total', 'Total', 48.9700, 9),
(14, 4, 'sub_total', 'Sub-Total', 19.9900, 1),
(15, 4, 'shipping', 'Flat Shipping Rate', 5.0000, 3),
(16, 4, 'total', 'Total', 24.9900, 9),
(17, 5, 'sub_total', 'Sub-Total', 49.9800, 1),
(18, 5, 'total', 'Total', 49.9800, 9);
INSERT INTO oc_order_history (order_history_id, order_id, order_status_id, notify, comment, date_added) VALUES
(1, 1, 1, 0, '', '2023-05-10 14:00:00'),
(2, 1, 2, 1, 'Payment received.', '2023-05-11 09:00:00'),
(3, 1, 5, 1, 'Delivered.', '2023-05-12 09:00:00'),
(4, 2, 1, 0, '', '2023-07-10 15:00:00'),
(5, 2, 3, 1, 'Shipped with tracking 1Z999.', '2023-07-11 08:00:00'),
(6, 3, 1, 0, '', '2024-01-15 11:00:00'),
(7, 5, 1, 0, '', '2024-03-03 16:00:00'),
(8, 5, 7, 1, 'Cancelled by customer.', '2024-03-04 10:00:00');

-- Returns, reviews, information pages, SEO URLs ----------------------------------------------------------------------------

INSERT INTO oc_return_reason (return_reason_id, language_id, name) VALUES
(1, 1, 'Dead On Arrival'), (2, 1, 'Faulty, please supply details'), (3, 1, 'Received Wrong Item'),
(1, 2, 'Defekt bei Ankunft'), (2, 2, 'Fehlerhaft'), (3, 2, 'Falscher Artikel');
INSERT INTO oc_return_action (return_action_id, language_id, name) VALUES
(1, 1, 'Credit Issued'), (2, 1, 'Refunded'), (3, 1, 'Replacement Sent'),
(1, 2, 'Gutschrift'), (2, 2, 'Erstattet'), (3, 2, 'Ersatz gesendet');
INSERT INTO oc_return_status (return_status_id, language_id, name) VALUES
(1, 1, 'Pending'), (2, 1, 'Awaiting Products'), (3, 1, 'Complete'),
(1, 2, 'Ausstehend'), (2, 2, 'Warte auf Ware'), (3, 2, 'Abgeschlossen');
INSERT INTO oc_return (return_id, order_id, product_id, customer_id, firstname, lastname, email, telephone, product, model, quantity, opened, return_reason_id, return_action_id, return_status_id, comment, date_ordered, date_added, date_modified) VALUES
(1, 1, 3, 1, 'John', 'Smith', 'john.smith@example.com', '+44 20 7946 0000', 'Paper Novel', 'BK-NOV', 1, 0, 2, 2, 3, 'Pages missing.', '2023-05-10', '2023-05-20 10:00:00', '2023-05-25 10:00:00'),
(2, 2, 2, 2, 'Maria', 'Muster', 'maria@example.de', '+49 30 1234567', 'Smartphone X', 'SPX', 1, 1, 1, 3, 1, 'Does not switch on.', '2023-07-10', '2023-07-20 10:00:00', '2023-07-20 10:00:00');
INSERT INTO oc_return_history (return_history_id, return_id, return_status_id, notify, comment, date_added) VALUES
(1, 1, 1, 0, 'Return opened.', '2023-05-20 10:00:00'),
(2, 1, 3, 1, 'Refund sent.', '2023-05-25 10:00:00'),
(3, 2, 1, 0, 'Return opened.', '2023-07-20 10:00:00');

INSERT INTO oc_review (review_id, product_id, customer_id, author, `text`, rating, status, date_added, date_modified) VALUES
(1, 1, 1, 'John Smith', 'Great laptop, fast and light. Battery lasts all day.', 5, 1, '2023-05-15 10:00:00', '2023-05-15 10:00:00'),
(2, 2, 0, 'Anna', 'Nice phone with a good camera and a long battery life.', 4, 1, '2023-07-15 10:00:00', '2023-07-15 10:00:00'),
(3, 4, 2, 'Maria Muster', '', 3, 1, '2023-08-01 10:00:00', '2023-08-01 10:00:00'),
(4, 1, 4, 'Peter Parker', 'Waiting for approval, this review is not published yet.', 2, 0, '2024-03-05 10:00:00', '2024-03-05 10:00:00');

INSERT INTO oc_information (information_id, bottom, sort_order, status) VALUES (1, 1, 1, 1), (2, 1, 2, 1), (3, 0, 3, 1);
INSERT INTO oc_information_description (information_id, language_id, title, description, meta_title, meta_description, meta_keyword) VALUES
(1, 1, 'About Us', '&lt;p&gt;We sell sample goods.&lt;/p&gt;', 'About Sample Shop', 'About the shop', 'about'),
(2, 1, 'Delivery Information', '&lt;p&gt;We ship worldwide.&lt;/p&gt;', 'Delivery', 'Delivery terms', 'delivery'),
(3, 1, 'Privacy Policy', '&lt;p&gt;We keep your data safe.&lt;/p&gt;', 'Privacy', 'Privacy policy', 'privacy'),
(1, 2, 'Über uns', '&lt;p&gt;Wir verkaufen Beispielwaren.&lt;/p&gt;', 'Über den Shop', 'Über uns', 'ueber-uns'),
(2, 2, 'Lieferinformationen', '&lt;p&gt;Wir liefern weltweit.&lt;/p&gt;', 'Lieferung', 'Lieferbedingungen', 'lieferung'),
(3, 2, 'Datenschutz', '&lt;p&gt;Ihre Daten sind sicher.&lt;/p&gt;', 'Datenschutz', 'Datenschutz', 'datenschutz');
INSERT INTO oc_information_to_store (information_id, store_id) VALUES (1, 0), (2, 0), (3, 0), (1, 1);

INSERT INTO oc_seo_url (seo_url_id, store_id, language_id, `query`, keyword) VALUES
(1, 0, 1, 'category_id=1', 'electronics'), (2, 0, 2, 'category_id=1', 'elektronik'),
(3, 0, 1, 'category_id=2', 'computers'), (4, 0, 1, 'category_id=3', 'laptops'),
(5, 0, 1, 'category_id=4', 'phones'), (6, 0, 1, 'category_id=5', 'books'), (7, 0, 1, 'category_id=6', 'fiction'),
(8, 0, 1, 'product_id=1', 'laptop-pro-15'), (9, 0, 2, 'product_id=1', 'laptop-pro-15-de'),
(10, 0, 1, 'product_id=2', 'smartphone-x'), (11, 0, 1, 'product_id=3', 'paper-novel'),
(12, 0, 1, 'product_id=4', 't-shirt'), (13, 0, 1, 'product_id=5', 'e-book-guide'),
(14, 0, 1, 'manufacturer_id=1', 'acme'), (15, 0, 1, 'manufacturer_id=2', 'globex'),
(16, 0, 1, 'information_id=1', 'about-us'), (17, 0, 1, 'information_id=2', 'delivery'), (18, 0, 1, 'information_id=3', 'privacy'),
(19, 0, 1, 'common/home', ''), (20, 1, 1, 'product_id=1', 'outlet-laptop');
