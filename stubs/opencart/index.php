<?php
// Stands in for an OpenCart 3.0 shop's front index.php: only its VERSION line (which the bridge reads) and a title.
define('VERSION', '3.0.3.8');

echo 'Sample Shop (OpenCart ' . VERSION . ' stand-in)';
